using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.ServiceHelper;
using System.Data;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Search, word status and character library of the translation platform.
    /// </summary>
    public static class LangToolServiceHelper
    {
        public static DataTable GetSearchData(Context ctx, Dictionary<string, string> filter, string sourceLocaleId, string destLocaleId, List<string> resTypes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The character library of the locale pair (T_BAS_CHARLIB): each source character or word to its target form.
        /// </summary>
        public static Dictionary<string, string> InitDbWordCharLibInstance(Context ctx, int sourceLocaleId, int destLocaleId)
        {
            var charLib = new Dictionary<string, string>();
            foreach (var row in DBServiceHelper.ExecuteDynamicObject(ctx, "select FSOURCEVALUE, FDESTVALUE from T_BAS_CHARLIB where FSOURCELOCALEID = @SRC and FDESTLOCALEID = @DEST",
                null, null, CommandType.Text, new SqlParam("@SRC", KDDbType.Int32, sourceLocaleId), new SqlParam("@DEST", KDDbType.Int32, destLocaleId)))
            {
                charLib[Convert.ToString(row["FSOURCEVALUE"])] = Convert.ToString(row["FDESTVALUE"]);
            }
            return charLib;
        }

        public static List<string> GetAllObjectIdsByType(Context ctx, Context metaCtx, LangEnums.ResSourceType resSourceType, int modelTypeId = 0)
        {
            throw new NotImplementedException();
        }

        public static void UpdateWordItemsStatusByObjectId(Context ctx, LangEnums.ResSourceType resSourceType, char status, string objectId, int modelTypeId = 0, bool byModelType = false)
        {
            throw new NotImplementedException();
        }

        public static int SynchroTopClass(Context ctx, Context metaCtx)
        {
            throw new NotImplementedException();
        }
    }
}
