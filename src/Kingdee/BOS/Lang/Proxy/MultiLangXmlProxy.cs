using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.Proxy
{
    /// <summary>
    /// Reads the translatable words of an XML object (convert rule, process, write-back rule,
    /// version) of one model type, and writes translations back into it.
    /// </summary>
    public class MultiLangXmlProxy
    {
        private Context _ctx;
        private LangToolContext _langContext;
        private Context _metaContext;

        public MultiLangXmlProxy(Context ctx, LangToolContext langContext, Context metaContext, int modelTypeId)
        {
            this._ctx = ctx;
            this._langContext = langContext;
            this._metaContext = metaContext ?? ctx;
            this.ModelTypeId = modelTypeId;
        }

        public int ModelTypeId { get; private set; }

        public bool InvalidateDeleteWordOpen { get; set; }

        private MultiLangXmlData _multiLangXmlDataList;

        /// <summary>
        /// The XML object being translated; set to null to load it again on the next read.
        /// </summary>
        public MultiLangXmlData MultiLangXmlDataList
        {
            get
            {
                if (this._multiLangXmlDataList == null)
                {
                    this._multiLangXmlDataList = new MultiLangXmlData() { XmlData = this.GetToTranslateMetaData() };
                }
                return this._multiLangXmlDataList;
            }
            set { this._multiLangXmlDataList = value; }
        }

        public AbstractBusinessMetadata GetToTranslateMetaData()
        {
            throw new NotImplementedException();
        }

        public Dictionary<string, MetaDataMultiLangTransItem> GetMetaDataMultiLangTransItems(out bool changed, bool loadTranslated = false, FilterParameter filter = null)
        {
            throw new NotImplementedException();
        }

        public void SyncMultiLangWordList(bool addNew = false, bool updateChanged = false, bool invalidateDeleted = false)
        {
            throw new NotImplementedException();
        }

        public DynamicObject[] GetTranslatedWords(string formId, string sourceLocaleId, string destLocaleId)
        {
            throw new NotImplementedException();
        }

        public bool ExistTranslatedStatus()
        {
            throw new NotImplementedException();
        }

        public void UpdateTranslatedStatus(BOSEnums.Enu_MetaObjTransStatus status)
        {
            throw new NotImplementedException();
        }

        public void SaveTranslatedMetaData()
        {
            throw new NotImplementedException();
        }
    }
}
