using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Translated words with the same source text, used to fill untranslated ones.
    /// </summary>
    public static class LangTranSameServiceHelper
    {
        public static DynamicObject[] GetTranlateSameData_ForCodeTip(Context ctx, string subSystemId, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            throw new NotImplementedException();
        }

        public static DynamicObject[] GetTranlateSameData_ForInitData(Context ctx, string nodeId, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Translated, valid words of the locale pair (of any form or view) whose source text is one
        /// of the object's words (those that the filter keeps), as word rows.
        /// </summary>
        public static DynamicObject[] GetTranlateSameData_ForMeta(Context ctx, string metaDataId, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            return GetSameData(ctx, FormIdConst.BOS_LangFormTransBill, DbConst.ResMetadataWordsTran, "", metaDataId, 0, sourceLocaleId, destLocaleId, filter);
        }

        /// <summary>
        /// The same for an XML object, among the words of its model type.
        /// </summary>
        public static DynamicObject[] GetTranlateSameData_ForXml(Context ctx, int modelTypeId, string xmlDataId, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            return GetSameData(ctx, FormIdConst.BOS_LangXmlTransBill, DbConst.ResXmlDataWordsTran, " and FMODELTYPEID = @MT", xmlDataId, modelTypeId, sourceLocaleId, destLocaleId, filter);
        }

        private static DynamicObject[] GetSameData(Context ctx, string listFormId, string table, string modelType, string objectId, int modelTypeId, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            string sql = string.Format(@"select FID from {0} where FSOURCELOCALEID = @SRC and FDESTLOCALEID = @DEST and FDOCUMENTSTATUS in ('B', 'C') and FINVALIDESTATUS = 'A'
and ifnull(FDESTVALUE, '') <> ''{1} and FSOURCEVALUE in (select FSOURCEVALUE from {0} where FOBJECTID = @OBJ{1}{2}) order by FID", table, modelType,
                filter == null || string.IsNullOrWhiteSpace(filter.FilterString) ? "" : " and (" + filter.FilterString + ")");
            return MultiLangWordProxyBase.LoadRows(ctx, listFormId, DBServiceHelper.ExecuteDataSet(ctx, sql, new SqlParam("@SRC", KDDbType.Int32, sourceLocaleId),
                new SqlParam("@DEST", KDDbType.Int32, destLocaleId), new SqlParam("@OBJ", KDDbType.String, objectId), new SqlParam("@MT", KDDbType.Int32, modelTypeId)).Tables[0]);
        }

        public static DynamicObject[] GetTranlateSameDataBySourceValue(Context ctx, Dictionary<int, string> sourceValues, int sourceLocaleId, int destLocaleId, LangEnums.ResSourceType resSourceType)
        {
            throw new NotImplementedException();
        }
    }
}
