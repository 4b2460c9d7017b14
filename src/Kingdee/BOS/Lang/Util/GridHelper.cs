using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;

namespace Kingdee.BOS.Lang.Util
{
    /// <summary>
    /// Moves the focus of a word grid.
    /// </summary>
    public static class GridHelper
    {
        /// <summary>
        /// Focuses and selects the row, as a user's click on it does, so the owning view's plug-ins
        /// see the row click. A row outside the grid (an empty grid, or a step past either end)
        /// leaves everything as it is.
        /// </summary>
        public static void GotoRow(EntryGrid grid, int row, IDynamicFormView view, string entityKey)
        {
            if (grid == null || row < 0 || row >= view.Model.GetEntryRowCount(entityKey))
            {
                return;
            }
            grid.FocusRow = row;
            grid.SelectedRows = new int[] { row };
            view.Model.SetEntryCurrentRowIndex(entityKey, row);
            ((IDynamicFormViewService)view).EntityRowClick(new EntityRowClickEventArgs { Key = entityKey, Row = row });
        }
    }
}
