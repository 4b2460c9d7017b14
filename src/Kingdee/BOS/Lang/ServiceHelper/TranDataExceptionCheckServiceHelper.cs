using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Lang.Proxy;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Checks of translation data: translations with Chinese left, changed sources and differing translations.
    /// </summary>
    public static class TranDataExceptionCheckServiceHelper
    {
        private const string HaveChinese = "_TranHaveChinese.ResSourceType";
        private const string SourceValueChange = "_TranSourceValueChange.ResSourceType";
        private const string DestValueDiff = "_TranDestValueDiff.ResSourceType";
        /// <summary>
        /// Fixed leaves of a kind's diff node: words of one source entry, or of one source text, translated differently.
        /// </summary>
        private const string DiffSameEntry = "_TranDestValueDiff.SourceEntryId";
        private const string DiffSameText = "_TranDestValueDiff.SourceValue";

        private static readonly Regex Chinese = new Regex("[\u4e00-\u9fa5]");

        private static readonly Dictionary<LangEnums.ResSourceType, string> TypeNames = new Dictionary<LangEnums.ResSourceType, string>
        {
            { LangEnums.ResSourceType.CodeString, "提示语" },
            { LangEnums.ResSourceType.InitData, "预置数据" },
            { LangEnums.ResSourceType.Metadata, "界面元数据" }
        };

        /// <summary>
        /// Per word kind: its checks, ids "&lt;kind number&gt;_..." (the diff node holds fixed leaves).
        /// </summary>
        public static TreeNode GetTranDataExceptionTreeRootNode(Context ctx, int sourceLocaleId, int destLocaleId)
        {
            TreeNode root = new TreeNode { id = "0", parentid = "", text = "翻译数据检查" };
            foreach (LangEnums.ResSourceType type in LangToolUtil.GetResSourceTypeFormIdDictionary().Keys)
            {
                string prefix = ((int)type).ToString();
                TreeNode kind = Add(root, prefix + "_ResSourceType", TypeNames[type]);
                Add(kind, prefix + HaveChinese, "译文含中文");
                Add(kind, prefix + SourceValueChange, "原文变化");
                TreeNode diff = Add(kind, prefix + DestValueDiff, "差异-同一原文的译文不同");
                Add(diff, prefix + DiffSameEntry, "原文内码相同");
                Add(diff, prefix + DiffSameText, "原文相同");
            }
            return root;
        }

        private static TreeNode Add(TreeNode parent, string id, string text)
        {
            TreeNode node = new TreeNode { id = id, parentid = parent.id, text = text };
            parent.children.Add(node);
            return node;
        }

        /// <summary>
        /// Valid words of the kind whose translation still holds Chinese characters, at most maxRows.
        /// </summary>
        public static DynamicObject[] LoadTranHaveChinese(Context ctx, int sourceLocaleId, int destLocaleId, LangEnums.ResSourceType resSourceType, int maxRows)
        {
            string formId, table = StoreTable(ctx, resSourceType, out formId);
            List<object> ids = Query(ctx, "select FID, FDESTVALUE from " + table + " where " + Valid("") + " order by FBILLNO", sourceLocaleId, destLocaleId, -1)
                .Where(r => Chinese.IsMatch(Convert.ToString(r["FDESTVALUE"]))).Select(r => r["FID"]).ToList();
            return MultiLangWordProxyBase.LoadRows(ctx, formId, maxRows < 0 ? ids : ids.Take(maxRows).ToList());
        }

        /// <summary>
        /// Valid translated words of the kind whose source text has changed since: ftranid (the word) and
        /// FSOURCEVALUE (the source text now), at most maxRows.
        /// </summary>
        public static DynamicObjectCollection GetTranSourceValueChange(Context ctx, int sourceLocaleId, int destLocaleId, LangEnums.ResSourceType resSourceType, int maxRows)
        {
            string formId, table = StoreTable(ctx, resSourceType, out formId);
            if (resSourceType == LangEnums.ResSourceType.Metadata)
                return FormSourceValueChange(ctx, table, sourceLocaleId, destLocaleId, maxRows);
            return Query(ctx, "select t.FID as ftranid, i.FVALUE as FSOURCEVALUE from " + table + " t join " + SourceItems[resSourceType]
                + " where " + Valid("t.") + " and isnull(i.FVALUE, '') <> isnull(t.FSOURCEVALUE, '') order by t.FBILLNO",
                sourceLocaleId, destLocaleId, maxRows);
        }

        /// <summary>
        /// For form words, the source texts are the forms' texts now, read in the first data centre of the
        /// user's enabled scheme that holds the form.
        /// </summary>
        private static DynamicObjectCollection FormSourceValueChange(Context ctx, string table, int sourceLocaleId, int destLocaleId, int maxRows)
        {
            DynamicObjectType type = new DynamicObjectType("QueryRow");
            type.RegisterSimpleProperty("ftranid", typeof(object));
            type.RegisterSimpleProperty("FSOURCEVALUE", typeof(object));
            DynamicObjectCollection result = new DynamicObjectCollection(type);
            List<Context> dataCentres = LangToolUtil.GetEnabledSchemeDataCenters(ctx);
            foreach (var form in Query(ctx, "select FID, FSOURCEENTRYID, FSOURCEVALUE, FOBJECTID from " + table + " where " + Valid("") + " order by FBILLNO",
                sourceLocaleId, destLocaleId, -1).GroupBy(r => Convert.ToString(r["FOBJECTID"])))
            {
                Context metaCtx = dataCentres.FirstOrDefault(c => LangToolUtil.HoldsObject(c, form.Key));
                if (metaCtx == null)
                    continue;
                bool changed;
                Dictionary<string, string> now = new MultiLangMetaDataProxy(ctx, new LangToolContext { FormID = form.Key, SourceLocaleID = sourceLocaleId.ToString(), DestLocaleID = destLocaleId.ToString() }, metaCtx)
                    .GetMetaDataMultiLangTransItems(out changed).Values.Where(i => i.WordPK > 0).GroupBy(i => i.WordPK.ToString()).ToDictionary(g => g.Key, g => g.First().SourceValue);
                foreach (DynamicObject row in form.Where(r => now.ContainsKey(Convert.ToString(r["FSOURCEENTRYID"])) && now[Convert.ToString(r["FSOURCEENTRYID"])] != Convert.ToString(r["FSOURCEVALUE"])))
                {
                    if (maxRows >= 0 && result.Count >= maxRows)
                        return result;
                    DynamicObject found = new DynamicObject(type);
                    found["ftranid"] = row["FID"];
                    found["FSOURCEVALUE"] = now[Convert.ToString(row["FSOURCEENTRYID"])];
                    result.Add(found);
                }
            }
            return result;
        }

        /// <summary>
        /// The source texts of the words of each kind: the items "i" of the source locale joined to the word "t".
        /// </summary>
        private static readonly Dictionary<LangEnums.ResSourceType, string> SourceItems = new Dictionary<LangEnums.ResSourceType, string>
        {
            { LangEnums.ResSourceType.CodeString, "t_bas_restextitem i on i.FRESFILEID = t.FSOURCEENTRYID and i.FLOCALEID = t.FSOURCELOCALEID" },
            { LangEnums.ResSourceType.InitData, "t_bas_resinitdataitem i on cast(i.FID as text) = t.FSOURCEENTRYID and i.FLOCALEID = t.FSOURCELOCALEID" }
        };

        /// <summary>
        /// Valid translated words of the kind whose source entry (leaf ..SourceEntryId) or source text (leaf
        /// ..SourceValue) has another translation, grouped by source text.
        /// </summary>
        public static DynamicObject[] LoadTranDestValueDiff(Context ctx, int sourceLocaleId, int destLocaleId, LangEnums.ResSourceType resSourceType, string key, int maxRows)
        {
            string formId, table = StoreTable(ctx, resSourceType, out formId);
            string sql = string.Format(@"select FID from {0} t where {1} and exists (select 1 from {0} o where {2} and o.FSOURCEVALUE = t.FSOURCEVALUE
and o.FDESTVALUE <> t.FDESTVALUE{3}) order by FSOURCEVALUE, FSOURCEENTRYID, FBILLNO", table, Valid("t."), Valid("o."),
                key.EndsWith(DiffSameEntry) ? " and o.FSOURCEENTRYID = t.FSOURCEENTRYID" : "");
            return MultiLangWordProxyBase.LoadRows(ctx, formId, Query(ctx, sql, sourceLocaleId, destLocaleId, maxRows).Select(r => r["FID"]).ToList());
        }

        /// <summary>
        /// Valid translated words of the locale pair (columns of alias a).
        /// </summary>
        private static string Valid(string a)
        {
            return string.Format("{0}FSOURCELOCALEID = @SRC and {0}FDESTLOCALEID = @DEST and {0}FINVALIDESTATUS = 'A' and isnull({0}FDESTVALUE, '') <> ''", a);
        }

        private static string StoreTable(Context ctx, LangEnums.ResSourceType resSourceType, out string formId)
        {
            formId = LangToolUtil.GetResSourceTypeFormIdDictionary()[resSourceType];
            return CacheManagerHelper.GetFormMetaData(ctx, formId).BusinessInfo.Entrys[0].TableName;
        }

        /// <summary>
        /// The rows of the query, at most maxRows (-1: all).
        /// </summary>
        private static DynamicObjectCollection Query(Context ctx, string sql, int sourceLocaleId, int destLocaleId, int maxRows)
        {
            return DBServiceHelper.ExecuteDynamicObject(ctx, sql + " limit @MAX", null, null, System.Data.CommandType.Text, new SqlParam("@SRC", KDDbType.Int32, sourceLocaleId),
                new SqlParam("@DEST", KDDbType.Int32, destLocaleId), new SqlParam("@MAX", KDDbType.Int32, maxRows));
        }
    }
}
