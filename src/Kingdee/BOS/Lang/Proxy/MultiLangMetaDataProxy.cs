using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.Proxy
{
    /// <summary>
    /// Reads the translatable words of a form's metadata in a data centre, keeps them in the
    /// tool's word table and writes translations back into the metadata.
    /// </summary>
    public class MultiLangMetaDataProxy
    {
        protected Context _ctx;
        protected LangToolContext _langContext;
        protected Context _metaContext;

        public MultiLangMetaDataProxy(Context ctx, LangToolContext langContext, Context metaContext)
        {
            this._ctx = ctx;
            this._langContext = langContext;
            this._metaContext = metaContext ?? ctx;
        }

        public bool InvalidateDeleteWordOpen { get; set; }

        private MultiLangMetaData _formMultiLangMetaData;

        /// <summary>
        /// The metadata being translated; set to null to load it again on the next read.
        /// </summary>
        public MultiLangMetaData FormMultiLangMetaData
        {
            get
            {
                if (this._formMultiLangMetaData == null)
                {
                    this._formMultiLangMetaData = new MultiLangMetaData() { MetaData = this.GetToTranslateMetaData() };
                }
                return this._formMultiLangMetaData;
            }
            set { this._formMultiLangMetaData = value; }
        }

        /// <summary>
        /// A copy of the target form's metadata in the data centre, free to change and save.
        /// </summary>
        public virtual FormMetadata GetToTranslateMetaData()
        {
            return (FormMetadata)ObjectUtils.CreateCopy(FormMetaDataCache.GetCachedFormMetaData(this._metaContext, this._langContext.FormID));
        }

        public virtual Dictionary<string, MetaDataMultiLangTransItem> GetMetaDataMultiLangTransItems(out bool changed, bool loadTranslated = false, FilterParameter filter = null)
        {
            throw new NotImplementedException();
        }

        public virtual void SyncMultiLangWordList(bool addNew = false, bool updateChanged = false, bool invalidateDeleted = false)
        {
            throw new NotImplementedException();
        }

        public virtual DynamicObject[] GetTranslatedWords(string formId, string sourceLocaleId, string destLocaleId)
        {
            throw new NotImplementedException();
        }

        public virtual bool ExistTranslatedStatus()
        {
            throw new NotImplementedException();
        }

        public virtual void UpdateTranslatedStatus(BOSEnums.Enu_MetaObjTransStatus status)
        {
            throw new NotImplementedException();
        }

        public virtual void SaveTranslatedMetaData()
        {
            throw new NotImplementedException();
        }
    }
}
