using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Lang.Const;
using Kingdee.BOS.Lang.LangEntity;
using Kingdee.BOS.ServiceHelper;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.Proxy
{
    /// <summary>
    /// Reads the translatable words of an XML object (convert rule, process, write-back rule,
    /// version) of one model type, and writes translations back into it.
    /// </summary>
    public class MultiLangXmlProxy : MultiLangWordProxyBase
    {
        public MultiLangXmlProxy(Context ctx, LangToolContext langContext, Context metaContext, int modelTypeId)
            : base(ctx, langContext, metaContext)
        {
            this.ModelTypeId = modelTypeId;
        }

        public int ModelTypeId { get; private set; }

        protected override string StoreTable { get { return DbConst.ResXmlDataWordsTran; } }

        protected override string IndexTable { get { return DbConst.ResXmlDataIndex; } }

        protected override string DefaultListFormId { get { return FormIdConst.BOS_LangXmlTransBill; } }

        protected override AbstractBusinessMetadata Current { get { return MultiLangXmlDataList.XmlData; } }

        protected override Dictionary<string, object> ObjectColumns(string objectId)
        {
            return new Dictionary<string, object> { { "FOBJECTID", objectId }, { "FMODELTYPEID", ModelTypeId } };
        }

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
                    this.GetToTranslateMetaData();
                }
                return this._multiLangXmlDataList;
            }
            set { this._multiLangXmlDataList = value; }
        }

        /// <summary>
        /// Loads the XML object from its data centre afresh; the copy becomes the one this proxy
        /// reads and saves.
        /// </summary>
        public AbstractBusinessMetadata GetToTranslateMetaData()
        {
            AbstractBusinessMetadata data = MetaDataServiceHelper.Load(this._metaContext, this._langContext.FormID, false);
            this._multiLangXmlDataList = new MultiLangXmlData() { XmlData = data };
            return data;
        }
    }
}
