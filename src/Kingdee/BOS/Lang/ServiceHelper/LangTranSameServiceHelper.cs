using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Translated words with the same source text, used to fill untranslated ones.
    /// </summary>
    public static class LangTranSameServiceHelper
    {
        /// <summary>
        /// Translated, valid code strings of the locale pair (of any subsystem) whose source text is one of the
        /// subsystem's, as bills, approved ones first.
        /// </summary>
        public static DynamicObject[] GetTranlateSameData_ForCodeTip(Context ctx, string subSystemId, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            return GetSame(ctx, FormIdConst.BOS_LangCodeStringTransBill, DbConst.ResTextTranTable, "select FVALUE from t_bas_restextitem where FLOCALEID = @SRC and FSUBSYSID = @K",
                sourceLocaleId, destLocaleId, new SqlParam("@K", KDDbType.String, subSystemId));
        }

        /// <summary>
        /// The same for the words of a registered column (node "tableId-fieldId").
        /// </summary>
        public static DynamicObject[] GetTranlateSameData_ForInitData(Context ctx, string nodeId, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            int tableId, fieldId;
            MulLangGetDataServiceHelper.ParseNodeId(nodeId, out tableId, out fieldId);
            return GetSame(ctx, FormIdConst.BOS_LangInitDataTransBill, DbConst.ResInitDataItemTran, "select FVALUE from t_bas_resinitdataitem where FLOCALEID = @SRC and FTABLEID = @T and FFIELDID = @F",
                sourceLocaleId, destLocaleId, new SqlParam("@T", KDDbType.Int32, tableId), new SqlParam("@F", KDDbType.Int32, fieldId));
        }

        private static DynamicObject[] GetSame(Context ctx, string formId, string table, string sourceSql, int sourceLocaleId, int destLocaleId, params SqlParam[] more)
        {
            string sql = string.Format(@"select FID from {0} where FSOURCELOCALEID = @SRC and FDESTLOCALEID = @DEST and FDOCUMENTSTATUS in ('B', 'C') and FINVALIDESTATUS = 'A'
and isnull(FDESTVALUE, '') <> '' and FSOURCEVALUE in ({1}) order by FDOCUMENTSTATUS desc, FMODIFYDATE desc", table, sourceSql);
            List<object> ids = DBServiceHelper.ExecuteDataSet(ctx, sql, new[] { new SqlParam("@SRC", KDDbType.Int32, sourceLocaleId), new SqlParam("@DEST", KDDbType.Int32, destLocaleId) }
                .Concat(more).ToArray()).Tables[0].Rows.Cast<DataRow>().Select(r => r[0]).ToList();
            return MultiLangWordProxyBase.LoadRows(ctx, formId, ids);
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

        private static DynamicObject[] GetSameData(Context ctx, string listFormId, string table, string modelTypeCondition, string objectId, int modelTypeId, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            string sql = string.Format(@"select FID from {0} where FSOURCELOCALEID = @SRC and FDESTLOCALEID = @DEST and FDOCUMENTSTATUS in ('B', 'C') and FINVALIDESTATUS = 'A'
and isnull(FDESTVALUE, '') <> ''{1} and FSOURCEVALUE in (select FSOURCEVALUE from {0} where FOBJECTID = @OBJ{1}{2}) order by FID", table, modelTypeCondition,
                filter == null || string.IsNullOrWhiteSpace(filter.FilterString) ? "" : " and (" + filter.FilterString + ")");
            return MultiLangWordProxyBase.LoadRows(ctx, listFormId, DBServiceHelper.ExecuteDataSet(ctx, sql, new SqlParam("@SRC", KDDbType.Int32, sourceLocaleId),
                new SqlParam("@DEST", KDDbType.Int32, destLocaleId), new SqlParam("@OBJ", KDDbType.String, objectId), new SqlParam("@MT", KDDbType.Int32, modelTypeId)).Tables[0]
                .AsEnumerable().Select(r => r[0]));
        }

        /// <summary>
        /// Translated, valid words of the kind's store with one of the given source texts (id → source
        /// text), other than the given words themselves, as bills, approved ones first.
        /// </summary>
        public static DynamicObject[] GetTranlateSameDataBySourceValue(Context ctx, Dictionary<int, string> sourceValues, int sourceLocaleId, int destLocaleId, LangEnums.ResSourceType resSourceType)
        {
            string formId;
            if (sourceValues.Count == 0 || !LangToolUtil.GetResSourceTypeFormIdDictionary().TryGetValue(resSourceType, out formId))
                return new DynamicObject[0];
            return GetSame(ctx, formId, CacheManagerHelper.GetFormMetaData(ctx, formId).BusinessInfo.Entrys[0].TableName, "select FID from table(fn_StrSplit(@V, ',', 1))",
                sourceLocaleId, destLocaleId, new SqlParam("@V", KDDbType.String, sourceValues.Values.Distinct().ToArray()))
                .Where(w => !sourceValues.ContainsKey(Convert.ToInt32(w["Id"]))).ToArray();
        }
    }
}
