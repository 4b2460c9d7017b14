/*
 * Rewrites the control JSON while the web form is being built, so that fields and entry-grid
 * columns edit as plain text boxes that fire update events. Required flags are cleared, and the
 * main menu override has an empty body.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.BarElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Lang.PlugIn
{
    public class TranslatableFormBuilderPlugin : AbstractDynamicWebFormBuilderPlugIn
    {
        public override void CreateControl(CreateControlEventArgs e)
        {
            if (e.ControlAppearance is FieldAppearance)
            {
                // Only fields that carry a mustinput key are changed: their required flag is
                // cleared and their width is fixed at 270.
                if (e.Control.ContainsKey("mustinput"))
                {
                    e.Control["mustinput"] = false;
                    e.Control["width"] = 270;
                }
                // Whatever editor type the field had, its inner item becomes an editable, visible
                // text field with fireUpdate set to 1.
                var item = e.Control.GetJSONObject("item");
                if (item != null)
                {
                    item["xtype"] = "textfield"; // 显示为文本框
                    item["editable"] = true;
                    item["visible"] = true;
                    item["fireUpdate"] = 1;
                }
            }
            else if (e.ControlAppearance is EntryEntityAppearance)
            {
                // Row-change events are turned on for entry grids.
                e.Control["FireRowChangeEvent"] = true;
                JSONArray columns = (JSONArray)e.Control["columns"];
                foreach (JSONObject column in columns)
                {
                    // Every grid column that has an editor gets the same text-field treatment;
                    // columns without an editor are left as they are.
                    var editor = column.GetJSONObject("editor");
                    if (editor != null)
                    {
                        editor["xtype"] = "textfield";
                        editor["editable"] = true;
                        editor["fireUpdate"] = 1;
                    }
                }
            }
        }

        /// <summary>
        /// The body is empty, so this builder adds nothing to the main menu.
        /// </summary>
        public override void CreateMainMenu(BarDataManager bar)
        {
        }
    }
}
