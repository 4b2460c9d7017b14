/*
 * Gives each searchable entry kind a small class that names its bill form and lazily loads that
 * form's record type from cached metadata. A subclass supplies only FormId. The context passed at
 * construction is the one used for the lookup.
 */
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Lang.LangEntity.SearchEntity
{
    /// <summary>
    /// A kind of stored translation entry found by the search: DType is the record type of the
    /// bill form that keeps entries of that kind.
    /// </summary>
    public abstract class SearchBaseObject
    {
        private readonly Context _ctx;
        /// <summary>
        /// Null until DType is first read. Each instance keeps its own copy, so two objects of the
        /// same kind each do their own lookup.
        /// </summary>
        private DynamicObjectType _dType;

        protected SearchBaseObject(Context ctx)
        {
            _ctx = ctx;
        }

        protected abstract string FormId { get; }

        public DynamicObjectType DType
        {
            get
            {
                if (_dType == null)
                {
                    // The metadata lookup runs on the first read of DType, not at construction, so
                    // creating an instance does no metadata work.
                    _dType = CacheManagerHelper.GetFormMetaData(_ctx, FormId).BusinessInfo.GetDynamicObjectType();
                }
                return _dType;
            }
        }
    }

    public class CodeStringOjbect : SearchBaseObject
    {
        public CodeStringOjbect(Context ctx) : base(ctx) { }

        protected override string FormId => FormIdConst.BOS_LangCodeStringTransBill;
    }

    public class InitDataObject : SearchBaseObject
    {
        public InitDataObject(Context ctx) : base(ctx) { }

        protected override string FormId => FormIdConst.BOS_LangInitDataTransBill;
    }

    /// <summary>
    /// Only the form bill is used here. BOS_LangViewTransBill, the other list form that
    /// LangToolContext maps to Metadata, has no search object in this file.
    /// </summary>
    public class MetaDataObject : SearchBaseObject
    {
        public MetaDataObject(Context ctx) : base(ctx) { }

        protected override string FormId => FormIdConst.BOS_LangFormTransBill;
    }

    public class CommonWordObject : SearchBaseObject
    {
        public CommonWordObject(Context ctx) : base(ctx) { }

        protected override string FormId => FormIdConst.BOS_LangCommonWordsBill;
    }

    public class DomainWordObject : SearchBaseObject
    {
        public DomainWordObject(Context ctx) : base(ctx) { }

        protected override string FormId => FormIdConst.BOS_LangDomainWordsBill;
    }

    public class XmlDataObject : SearchBaseObject
    {
        public XmlDataObject(Context ctx) : base(ctx) { }

        protected override string FormId => FormIdConst.BOS_LangXmlTransBill;
    }
}
