using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.Proxy
{
    /// <summary>
    /// Submits translated words of a view to the common or domain word bank.
    /// </summary>
    public class WordBankProxy
    {
        private IDynamicFormView _view;

        public WordBankProxy(IDynamicFormView view)
        {
            this._view = view;
        }

        public void CommitToCommonWordBank(List<DynamicObject> words, int resSourceType)
        {
            throw new NotImplementedException();
        }

        public void CommitToDomainWordBank(List<DynamicObject> words, int resSourceType, string topClassId, string subSystemId)
        {
            throw new NotImplementedException();
        }
    }
}
