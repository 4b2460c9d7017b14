using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata.FieldElement;
using System;

namespace Kingdee.BOS.Lang.Util
{
    /// <summary>
    /// Lookups shared by the tool's bills.
    /// </summary>
    public static class LangCommonUtil
    {
        /// <summary>
        /// Opens the list of the base data the field refers to as a lookup; the callback gets the chosen
        /// rows (a ListSelectedRowCollection) when the lookup returns.
        /// </summary>
        public static void DoF7ButtonClick(IDynamicFormView view, string fieldKey, BaseDataField field, Action<FormResult> callback,
            bool isMultiSelect, string orderField, bool isShowApproved, BOSEnums.Enu_ListType listType, int orgId)
        {
            ListSelBillShowParameter param = new ListSelBillShowParameter
            {
                FormId = field.LookUpObjectId,
                ParentPageId = view.PageId,
                IsLookUp = true,
                MultiSelect = isMultiSelect,
                IsShowApproved = isShowApproved
            };
            view.ShowForm(param, callback);
        }
    }
}
