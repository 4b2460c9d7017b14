using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.Lang.Proxy
{
    /// <summary>
    /// Reads the translatable words of a form's metadata in a data centre, keeps them in the
    /// tool's word table and writes translations back into the metadata.
    /// </summary>
    public class MultiLangMetaDataProxy : MultiLangWordProxyBase
    {
        public MultiLangMetaDataProxy(Context ctx, LangToolContext langContext, Context metaContext)
            : base(ctx, langContext, metaContext)
        {
        }

        protected override string StoreTable { get { return DbConst.ResMetadataWordsTran; } }

        protected override string IndexTable { get { return DbConst.ResMetadataIndex; } }

        protected override string DefaultListFormId { get { return FormIdConst.BOS_LangFormTransBill; } }

        protected override AbstractBusinessMetadata Current { get { return FormMultiLangMetaData.MetaData; } }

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
                    this.GetToTranslateMetaData();
                }
                return this._formMultiLangMetaData;
            }
            set { this._formMultiLangMetaData = value; }
        }

        /// <summary>
        /// Loads the target form's metadata from its data centre afresh; the copy becomes the one
        /// this proxy reads and saves.
        /// </summary>
        public virtual FormMetadata GetToTranslateMetaData()
        {
            FormMetadata meta = MetaDataServiceHelper.Load(this._metaContext, this._langContext.FormID, false);
            this._formMultiLangMetaData = new MultiLangMetaData() { MetaData = meta };
            return meta;
        }
    }
}
