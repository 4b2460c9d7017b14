using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata.FieldElement;
using System;

namespace Kingdee.BOS.Lang.Util
{
    /// <summary>
    /// Lookups shared by the tool's bills.
    /// </summary>
    public static class LangCommonUtil
    {
        public static void DoF7ButtonClick(IDynamicFormView view, string fieldKey, BaseDataField field, Action<FormResult> callback,
            bool isMultiSelect, string orderField, bool isShowApproved, BOSEnums.Enu_ListType listType, int orgId)
        {
            throw new NotImplementedException();
        }
    }
}
