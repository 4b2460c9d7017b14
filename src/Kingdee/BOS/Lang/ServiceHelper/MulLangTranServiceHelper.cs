using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Lang.Trans;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Automatic translation of simplified Chinese words into traditional Chinese.
    /// </summary>
    public static class MulLangTranServiceHelper
    {
        private static readonly string[] WordTables = { DbConst.ResCommonWordsTable, DbConst.ResDomainWordsTable, DbConst.ResTextTranTable,
            DbConst.ResInitDataItemTran, DbConst.ResMetadataWordsTran, DbConst.ResXmlDataWordsTran };

        /// <summary>
        /// Fills the translations of every valid 2052 → destLocaleId word of the stores from its source
        /// through the character library, and marks them translated. Untranslated words only, or the
        /// translated (not approved) ones too when overwrite is set. Returns how many words were filled.
        /// </summary>
        public static int AutoTransToCHT(Context ctx, bool overwrite, int destLocaleId)
        {
            KDTransTool.InitInstance(LangToolServiceHelper.InitDbWordCharLibInstance(ctx, (int)LangEnums.LocalLngEnum.ZH_CN, destLocaleId), destLocaleId);
            int count = 0;
            foreach (string table in WordTables)
            {
                var words = DBServiceHelper.ExecuteDynamicObject(ctx, string.Format(@"select FID, FSOURCEVALUE from {0} where FSOURCELOCALEID = 2052 and FDESTLOCALEID = @DEST
                    and FINVALIDESTATUS <> 'B' and (FDOCUMENTSTATUS = 'A' or (@OVERWRITE = 1 and FDOCUMENTSTATUS = 'B'))", table), null, null, CommandType.Text,
                    new SqlParam("@DEST", KDDbType.Int32, destLocaleId), new SqlParam("@OVERWRITE", KDDbType.Int32, overwrite ? 1 : 0));
                foreach (var word in words)
                {
                    string value = KDTransTool.S2T(Convert.ToString(word["FSOURCEVALUE"]), destLocaleId);
                    count += DBServiceHelper.Execute(ctx, string.Format(@"update {0} set FDESTVALUE = @VALUE, FDESTWORDCOUNT = @COUNT, FDOCUMENTSTATUS = 'B',
                        FMODIFIERID = @USER, FMODIFYDATE = @NOW where FID = @ID", table), new List<SqlParam>
                    {
                        new SqlParam("@VALUE", KDDbType.String, value),
                        new SqlParam("@COUNT", KDDbType.Int32, WordHelper.Instance.ComputeWordsCount(value, destLocaleId)),
                        new SqlParam("@USER", KDDbType.Int64, ctx.UserId),
                        new SqlParam("@NOW", KDDbType.DateTime, DateTime.Now),
                        new SqlParam("@ID", KDDbType.Int64, word["FID"])
                    });
                }
            }
            return count;
        }
    }
}
