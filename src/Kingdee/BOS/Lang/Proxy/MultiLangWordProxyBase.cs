using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Kingdee.BOS.Lang.Proxy
{
    /// <summary>
    /// The words of a business object of a data centre (form, view or XML object). Every text of an
    /// element of its metadata is a word; the word store keeps a row per word and locale pair, all
    /// rows of a word sharing its word key (FSOURCEENTRYID). Translations saved in the store are
    /// written into the metadata's texts of the destination locale, and the object's translated
    /// status is kept in an index table.
    /// </summary>
    public abstract class MultiLangWordProxyBase
    {
        protected Context _ctx;
        protected LangToolContext _langContext;
        protected Context _metaContext;
        private Dictionary<string, MetaDataMultiLangTransItem> _items;

        protected MultiLangWordProxyBase(Context ctx, LangToolContext langContext, Context metaContext)
        {
            this._ctx = ctx;
            this._langContext = langContext;
            this._metaContext = metaContext ?? ctx;
        }

        /// <summary>
        /// When set, reading the words also forbids the stored words whose element the metadata no longer has.
        /// </summary>
        public bool InvalidateDeleteWordOpen { get; set; }

        protected abstract string StoreTable { get; }

        protected abstract string IndexTable { get; }

        protected abstract string DefaultListFormId { get; }

        /// <summary>
        /// The metadata whose texts are read and into which translations are saved.
        /// </summary>
        protected abstract AbstractBusinessMetadata Current { get; }

        /// <summary>
        /// Columns (with their values) that name the object's rows in the store and the index.
        /// </summary>
        protected virtual Dictionary<string, object> ObjectColumns(string objectId)
        {
            return new Dictionary<string, object> { { "FOBJECTID", objectId } };
        }

        private string ObjectCondition(string objectId, List<SqlParam> ps)
        {
            return string.Join(" and ", ObjectColumns(objectId).Select(c =>
            {
                ps.Add(new SqlParam("@" + c.Key, KDDbType.Object, c.Value));
                return c.Key + " = @" + c.Key;
            }));
        }

        private int Source { get { return int.Parse(_langContext.SourceLocaleID); } }

        private int Dest { get { return int.Parse(_langContext.DestLocaleID); } }

        /// <summary>
        /// The texts of the metadata's elements (form name, entities, fields, other controls, bar
        /// items), keyed by element type, element key and property.
        /// </summary>
        internal static Dictionary<string, Tuple<MetaDataMultiLangTransItem, LocaleValue>> GetTexts(AbstractBusinessMetadata meta)
        {
            var texts = new List<Tuple<string, string, string, LocaleValue>> { Tuple.Create("Form", meta.Id, "Name", meta.Name) };
            FormMetadata form = meta as FormMetadata;
            if (form != null)
            {
                texts.AddRange(form.BusinessInfo.Entrys.Select(e => Tuple.Create("Entity", e.Key, "Name", e.Name)));
                texts.AddRange(form.BusinessInfo.GetFieldList().Select(f => Tuple.Create("Field", f.Key, "Name", f.Name)));
                LayoutInfo layout = form.GetLayoutInfo();
                texts.AddRange(layout.Appearances.OfType<ControlAppearance>().Where(c => !(c is FieldAppearance) && !(c is EntityAppearance))
                    .Select(c => Tuple.Create("Control", c.Key, "Caption", c.Caption)));
                texts.AddRange(layout.Appearances.OfType<IMenuSurport>().SelectMany(m => m.Menu.BarItems).Select(b => Tuple.Create("BarItem", b.Key, "Caption", b.Caption)));
            }
            var result = new Dictionary<string, Tuple<MetaDataMultiLangTransItem, LocaleValue>>();
            foreach (var t in texts.Where(t => t.Item4 != null))
            {
                var item = new MetaDataMultiLangTransItem { TypeName = t.Item1, ElementKey = t.Item2, PropertyName = t.Item3 };
                result[item.ItemKey] = Tuple.Create(item, t.Item4);
            }
            return result;
        }

        /// <summary>
        /// Word key of each word of the object, by its item key (from the rows that hold the element).
        /// </summary>
        private Dictionary<string, int> GetWordKeys()
        {
            var ps = new List<SqlParam>();
            string sql = string.Format("select distinct FSOURCEENTRYID, FTYPENAME, FELEMENTKEY, FPROPERTYNAME from {0} where {1} and FELEMENTKEY is not null",
                StoreTable, ObjectCondition(_langContext.FormID, ps));
            var keys = new Dictionary<string, int>();
            foreach (DynamicObject row in DBServiceHelper.ExecuteDynamicObject(_ctx, sql, null, null, CommandType.Text, ps.ToArray()))
            {
                keys[new MetaDataMultiLangTransItem { TypeName = (string)row["FTYPENAME"], ElementKey = (string)row["FELEMENTKEY"], PropertyName = (string)row["FPROPERTYNAME"] }.ItemKey]
                    = Convert.ToInt32(row["FSOURCEENTRYID"]);
            }
            return keys;
        }

        /// <summary>
        /// The object's rows of the locale pair, by word key; a filter condition over the store's
        /// columns keeps only the rows it matches.
        /// </summary>
        private Dictionary<int, DynamicObject> GetPairRows(string filter)
        {
            var ps = new List<SqlParam> { new SqlParam("@SRC", KDDbType.Int32, Source), new SqlParam("@DEST", KDDbType.Int32, Dest) };
            string sql = string.Format("select * from {0} where {1} and FSOURCELOCALEID = @SRC and FDESTLOCALEID = @DEST{2} order by FID",
                StoreTable, ObjectCondition(_langContext.FormID, ps), string.IsNullOrWhiteSpace(filter) ? "" : " and (" + filter + ")");
            var rows = new Dictionary<int, DynamicObject>();
            foreach (DynamicObject row in DBServiceHelper.ExecuteDynamicObject(_ctx, sql, null, null, CommandType.Text, ps.ToArray()))
            {
                int key;
                if (int.TryParse(Convert.ToString(row["FSOURCEENTRYID"]), out key) && !rows.ContainsKey(key)) rows[key] = row;
            }
            return rows;
        }

        /// <summary>
        /// The object's texts of the source locale as words, with their destination texts. changed
        /// tells that some words are not in the store yet (their word key is 0). With loadTranslated
        /// a word takes its translation and status from its stored row of the locale pair; with a
        /// filter only the words whose row matches it are returned.
        /// </summary>
        public virtual Dictionary<string, MetaDataMultiLangTransItem> GetMetaDataMultiLangTransItems(out bool changed, bool loadTranslated = false, FilterParameter filter = null)
        {
            if (InvalidateDeleteWordOpen)
            {
                SyncMultiLangWordList(false, false, true);
            }
            AbstractBusinessMetadata meta = Current;
            Dictionary<string, int> keys = GetWordKeys();
            Dictionary<int, DynamicObject> rows = loadTranslated ? GetPairRows(null) : new Dictionary<int, DynamicObject>();
            HashSet<int> kept = filter == null || string.IsNullOrWhiteSpace(filter.FilterString) ? null : new HashSet<int>(GetPairRows(filter.FilterString).Keys);
            var items = new Dictionary<string, MetaDataMultiLangTransItem>();
            changed = false;
            foreach (var text in GetTexts(meta))
            {
                MetaDataMultiLangTransItem item = text.Value.Item1;
                item.SourceValue = text.Value.Item2[Source];
                if (string.IsNullOrWhiteSpace(item.SourceValue)) continue;
                item.DestValue = text.Value.Item2[Dest];
                item.ObjectId = _langContext.FormID;
                item.Version = meta.Version;
                item.InValidStatus = "A";
                int key;
                item.WordPK = keys.TryGetValue(text.Key, out key) ? key : 0;
                changed |= item.WordPK == 0;
                DynamicObject row;
                if (rows.TryGetValue(item.WordPK, out row))
                {
                    item.DestValue = row["FDESTVALUE"] == null ? item.DestValue : row["FDESTVALUE"].ToString();
                    item.InValidStatus = Convert.ToString(row["FINVALIDESTATUS"]);
                    item.InValiderId = Convert.ToInt64(row["FINVALIDERID"] ?? 0);
                    item.InValidDate = ToDate(row["FINVALIDEDATE"]);
                    item.SubmitDate = ToDate(row["FSUBMITDATE"]);
                }
                if (kept == null || kept.Contains(item.WordPK)) items[text.Key] = item;
            }
            _items = items;
            return items;
        }

        private static DateTime? ToDate(object value)
        {
            return value == null ? (DateTime?)null : value is DateTime ? (DateTime)value : DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Brings the metadata's words into the store for the locale pair: addNew adds a row (with a
        /// new word key) for each word not stored yet, updateChanged takes the metadata's source text
        /// into the pair's rows whose source text differs, invalidateDeleted forbids the rows of words
        /// whose element is gone.
        /// </summary>
        public virtual void SyncMultiLangWordList(bool addNew = true, bool updateChanged = true, bool invalidateDeleted = false)
        {
            AbstractBusinessMetadata meta = Current;
            var texts = GetTexts(meta).Where(t => !string.IsNullOrWhiteSpace(t.Value.Item2[Source])).ToDictionary(t => t.Key, t => t.Value);
            Dictionary<string, int> keys = GetWordKeys();
            Dictionary<int, DynamicObject> rows = GetPairRows(null);
            foreach (var text in texts)
            {
                string source = text.Value.Item2[Source], dest = text.Value.Item2[Dest];
                int key;
                if (!keys.TryGetValue(text.Key, out key))
                {
                    if (addNew) AddWord(text.Value.Item1, source, dest, meta.Version);
                }
                else if (updateChanged && rows.ContainsKey(key) && Convert.ToString(rows[key]["FSOURCEVALUE"]) != source)
                {
                    DBServiceHelper.Execute(_ctx, string.Format("update {0} set FSOURCEVALUE = @V, FSOURCEWORDCOUNT = @N where FID = @ID", StoreTable), new List<SqlParam>
                    {
                        new SqlParam("@V", KDDbType.String, source), new SqlParam("@N", KDDbType.Int32, WordHelper.Instance.ComputeWordsCount(source, Source)),
                        new SqlParam("@ID", KDDbType.Int64, Convert.ToInt64(rows[key]["FID"]))
                    });
                }
            }
            if (invalidateDeleted)
            {
                foreach (int key in keys.Where(k => !texts.ContainsKey(k.Key)).Select(k => k.Value))
                {
                    var ps = new List<SqlParam> { new SqlParam("@KEY", KDDbType.String, key.ToString()), new SqlParam("@NOW", KDDbType.DateTime, DateTime.Now) };
                    DBServiceHelper.Execute(_ctx, string.Format("update {0} set FINVALIDESTATUS = 'B', FINVALIDEDATE = @NOW where {1} and FSOURCEENTRYID = @KEY and FINVALIDESTATUS <> 'B'",
                        StoreTable, ObjectCondition(_langContext.FormID, ps)), ps);
                }
            }
        }

        /// <summary>
        /// Stores a new word for the locale pair; its row's id is its word key.
        /// </summary>
        private void AddWord(MetaDataMultiLangTransItem word, string source, string dest, string version)
        {
            long id = LangToolUtil.NextId(_ctx, StoreTable);
            var columns = new Dictionary<string, object>
            {
                { "FID", id }, { "FBILLNO", id.ToString() }, { "FSOURCEENTRYID", id.ToString() }, { "FSOURCELOCALEID", Source }, { "FDESTLOCALEID", Dest },
                { "FSOURCEVALUE", source }, { "FDESTVALUE", dest }, { "FDOCUMENTSTATUS", string.IsNullOrWhiteSpace(dest) ? "A" : "B" },
                { "FSOURCEWORDCOUNT", WordHelper.Instance.ComputeWordsCount(source, Source) }, { "FDESTWORDCOUNT", WordHelper.Instance.ComputeWordsCount(dest, Dest) },
                { "FCREATORID", _ctx.UserId }, { "FCREATEDATE", DateTime.Now }, { "FTYPENAME", word.TypeName }, { "FELEMENTKEY", word.ElementKey },
                { "FPROPERTYNAME", word.PropertyName }, { "FVERSION", version }
            };
            foreach (var c in ObjectColumns(_langContext.FormID)) columns[c.Key] = c.Value;
            DBServiceHelper.Execute(_ctx, string.Format("insert into {0} ({1}) values ({2})", StoreTable, string.Join(", ", columns.Keys), string.Join(", ", columns.Keys.Select(k => "@" + k))),
                columns.Select(c => new SqlParam("@" + c.Key, KDDbType.Object, c.Value)).ToList());
        }

        /// <summary>
        /// The object's stored rows of the locale pair, as records of the list form.
        /// </summary>
        public virtual DynamicObject[] GetTranslatedWords(string formId, string sourceLocaleId, string destLocaleId)
        {
            var ps = new List<SqlParam> { new SqlParam("@SRC", KDDbType.Int32, int.Parse(sourceLocaleId)), new SqlParam("@DEST", KDDbType.Int32, int.Parse(destLocaleId)) };
            string sql = string.Format("select FID from {0} where {1} and FSOURCELOCALEID = @SRC and FDESTLOCALEID = @DEST order by FID", StoreTable, ObjectCondition(formId, ps));
            return LoadRows(_ctx, _langContext.ListFormID ?? DefaultListFormId, DBServiceHelper.ExecuteDataSet(_ctx, sql, ps.ToArray()).Tables[0].AsEnumerable().Select(r => r[0]));
        }

        /// <summary>
        /// The list form's records of the ids, in the order of the ids.
        /// </summary>
        internal static DynamicObject[] LoadRows(Context ctx, string listFormId, IEnumerable<object> ids)
        {
            var type = CacheManagerHelper.GetFormMetaData(ctx, listFormId).BusinessInfo.GetDynamicObjectType();
            object[] all = ids.ToArray();
            var rows = new List<DynamicObject>();
            for (int i = 0; i < all.Length; i += 500)
            {
                rows.AddRange(BusinessDataServiceHelper.Load(ctx, all.Skip(i).Take(500).ToArray(), type));
            }
            List<string> order = all.Select(Convert.ToString).ToList();
            return rows.OrderBy(r => order.IndexOf(Convert.ToString(r["Id"]))).ToArray();
        }

        /// <summary>
        /// Whether the object has a translated status in the index.
        /// </summary>
        public virtual bool ExistTranslatedStatus()
        {
            var ps = new List<SqlParam>();
            string sql = string.Format("select count(*) from {0} where {1}", IndexTable, ObjectCondition(_langContext.FormID, ps));
            return Convert.ToInt32(DBServiceHelper.ExecuteDataSet(_ctx, sql, ps.ToArray()).Tables[0].Rows[0][0]) > 0;
        }

        /// <summary>
        /// Keeps the object's translated status in the index.
        /// </summary>
        public virtual void UpdateTranslatedStatus(BOSEnums.Enu_MetaObjTransStatus status)
        {
            var ps = new List<SqlParam> { new SqlParam("@STATUS", KDDbType.Int32, (int)status) };
            if (DBServiceHelper.Execute(_ctx, string.Format("update {0} set FSTATUS = @STATUS where {1}", IndexTable, ObjectCondition(_langContext.FormID, ps)), ps) == 0)
            {
                Dictionary<string, object> columns = ObjectColumns(_langContext.FormID);
                ps.Add(new SqlParam("@ID", KDDbType.Int64, LangToolUtil.NextId(_ctx, IndexTable)));
                DBServiceHelper.Execute(_ctx, string.Format("insert into {0} (FID, FSTATUS, {1}) values (@ID, @STATUS, {2})", IndexTable,
                    string.Join(", ", columns.Keys), string.Join(", ", columns.Keys.Select(k => "@" + k))), ps);
            }
        }

        /// <summary>
        /// Writes the translations of the words last read into the metadata's texts of the
        /// destination locale and saves the metadata in its data centre. As in the language
        /// package, only valid words with a translation (translated or approved) are written.
        /// </summary>
        public virtual void SaveTranslatedMetaData()
        {
            if (_items == null)
            {
                bool changed;
                GetMetaDataMultiLangTransItems(out changed, true);
            }
            AbstractBusinessMetadata meta = Current;
            foreach (var text in GetTexts(meta))
            {
                MetaDataMultiLangTransItem item;
                if (_items.TryGetValue(text.Key, out item) && item.InValidStatus != BillStatus.Forbid && !string.IsNullOrEmpty(item.DestValue))
                {
                    text.Value.Item2[Dest] = item.DestValue;
                }
            }
            MetaDataServiceHelper.Save(_metaContext, (FormMetadata)meta);
        }
    }
}
