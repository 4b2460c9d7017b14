using Kingdee.BOS.Lang.LangEntity;

namespace Kingdee.BOS.Lang.Proxy
{
    /// <summary>
    /// Metadata proxy for a view of a form (the view id is the context's FormID); the view depends
    /// on the form given by its id, and its words are kept under the view's id.
    /// </summary>
    public class MultiLangViewDataProxy : MultiLangMetaDataProxy
    {
        protected string _dependencyObjectId;

        public MultiLangViewDataProxy(Context ctx, LangToolContext langContext, Context metaContext, string dependencyObjectId)
            : base(ctx, langContext, metaContext)
        {
            this._dependencyObjectId = dependencyObjectId;
        }

        protected override string DefaultListFormId { get { return FormIdConst.BOS_LangViewTransBill; } }
    }
}
