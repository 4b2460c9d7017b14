/*
 * Submits words to the common or domain word bank, one word per service call. It collects a
 * success or failure result for each word and shows them all together in a batch-tips dialog once
 * every word is done.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Lang.ServiceHelper;
using Kingdee.BOS.Lang.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.Proxy
{
    /// <summary>
    /// Submits translated words of a view to the common or domain word bank, one at a time, and
    /// shows each word's result.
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
            // Each call gets a one-element list, so each word has its own true or false outcome.
            Commit(words, w => LangWordManageServiceHelper.CommitToCommonWordBank(_view.Context, new List<DynamicObject> { w }, resSourceType));
        }

        public void CommitToDomainWordBank(List<DynamicObject> words, int resSourceType, string topClassId, string subSystemId)
        {
            Commit(words, w => LangWordManageServiceHelper.CommitToDomainWordBank(_view.Context, new List<DynamicObject> { w }, resSourceType, topClassId, subSystemId));
        }

        private void Commit(List<DynamicObject> words, Func<DynamicObject, bool> commit)
        {
            // An empty selection shows a notice and never reaches the service.
            if (words.Count == 0)
            {
                _view.ShowMessage(ResManager.LoadKDString("请选择要提交的词条", "002439030013930", SubSystemType.LANG), MessageBoxType.Notice);
                return;
            }
            OperateResultCollection results = new OperateResultCollection();
            foreach (DynamicObject word in words)
            {
                // The word's source text keys its result and, after a localized prefix, titles it.
                string source = Convert.ToString(word["SourceValue"]), name = ResManager.LoadKDString("词条:", "002439030013936", SubSystemType.LANG) + source;
                // A false return becomes a fatal-error result whose message suggests the bank
                // already holds the same word. The loop still goes on to the next word.
                results.Add(commit(word)
                    ? InteractionHelper.GetNormalResult(source, name, ResManager.LoadKDString("提交成功!", "002439030013927", SubSystemType.LANG))
                    : InteractionHelper.GetFatalErrorResult(source, name, ResManager.LoadKDString("提交失败,可能词库已经存在相同词条!", "002439030013939", SubSystemType.LANG)));
            }
            _view.ShowOperateResult(results, "BOS_ListBatchTips");
        }
    }
}
