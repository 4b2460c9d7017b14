/*
 * Fills a dialog with a source text, a replacement text and a target key taken from its open
 * parameters. On a button click it writes the replacement into every row of the grandparent form's
 * second entity whose SourceValue matches, ignoring case. It then moves that grid to the last
 * matched row, pushes the change to the grandparent, and closes the dialog.
 */
using System;
using System.Linq;

using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

using Kingdee.BOS.Lang.Util;

namespace Kingdee.BOS.Lang.Tools
{
    public class LangMenuTrans : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// Holds the TargetKey open parameter; it stays null when that parameter is absent.
        /// </summary>
        private string targetEntityKey;
        public override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string sourceValue = "";
            string destValue = "";
            if (View.OpenParameter.GetCustomParameter("SourceValue") != null)
            {
                sourceValue = View.OpenParameter.GetCustomParameter("SourceValue").ToString();
            }
            if (View.OpenParameter.GetCustomParameter("DestValue") != null)
            {
                destValue = View.OpenParameter.GetCustomParameter("DestValue").ToString();
            }
            if (View.OpenParameter.GetCustomParameter("TargetKey") != null)
            {
                targetEntityKey = View.OpenParameter.GetCustomParameter("TargetKey").ToString();
            }
            // FMenuID comes from the property, so it is null without TargetKey, while missing
            // SourceValue or DestValue show as empty strings.
            this.Model.SetValue("FMenuID", TargetEntityKey);
            this.Model.SetValue("FSourceValue", sourceValue);
            this.Model.SetValue("FDestValue", destValue);
        }
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            // The form to update is two levels up; with no such form the click is cancelled, but
            // the dialog still closes below.
            IDynamicFormView parentView = View.ParentFormView.ParentFormView;
            if (parentView == null)
            {
                e.Cancel = true;
            }
            else
            {
                // The second entity in the grandparent's metadata is the grid searched and
                // updated.
                string entryKey = parentView.BusinessInfo.Entrys[1].Key;
                var entryObjs = (DynamicObjectCollection)parentView.Model.DataObject[entryKey];
                // A row whose SourceValue is "SAVE" matches a dialog FSourceValue of "Save".
                var matchedRows = entryObjs.Where(entry => StringUtils.EqualsIgnoreCase(entry["SourceValue"].ToString(), Model.GetValue("FSourceValue").ToString())).ToList();
                if (matchedRows.Count > 0)
                {
                    foreach (var obj in matchedRows)
                    {
                        parentView.Model.SetValue("FDestValue", Model.GetValue("FDestValue").ToString(), entryObjs.IndexOf(obj));
                    }
                    EntryGrid grid = parentView.GetControl<EntryGrid>(entryKey);
                    // The grid focuses the matched row that comes last in the collection, found by
                    // its index.
                    int lastRow = entryObjs.IndexOf(matchedRows[matchedRows.Count - 1]);
                    GridHelper.GotoRow(grid, lastRow, parentView, entryKey);
                    // The grandparent is not this view, so its changes are sent to it explicitly.
                    View.SendDynamicFormAction(parentView);
                }
            }
            View.Close();
        }

        public string TargetEntityKey
        {
            get
            {
                return targetEntityKey;
            }
        }
    }
}
