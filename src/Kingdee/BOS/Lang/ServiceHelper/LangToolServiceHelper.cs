using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.ServiceHelper;
using System.Data;
using System;
using System.Collections.Generic;
using System.Linq;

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
        /// The character library (T_LANG_CHARLIB: simplified → traditional character or word) for converting
        /// simplified Chinese into traditional.
        /// </summary>
        public static Dictionary<string, string> InitDbWordCharLibInstance(Context ctx, int sourceLocaleId, int destLocaleId)
        {
            return DBServiceHelper.ExecuteDataSet(ctx, "select FSIMPLIFIED, FTRADITIONAL from T_LANG_CHARLIB").Tables[0].Rows.Cast<DataRow>()
                .ToDictionary(r => r["FSIMPLIFIED"].ToString(), r => r["FTRADITIONAL"].ToString());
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
