/*
 * Builds the translation form's client controls with the required-input flag switched off on every
 * field, and overrides main menu creation to do nothing so the menu stays empty.
 */
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.BarElement;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.Lang.PlugIn
{
    public class DisabledFuncBuilderPlugin : AbstractDynamicWebFormBuilderPlugIn
    {
        public override void CreateControl(CreateControlEventArgs e)
        {
            if (e.ControlAppearance is FieldAppearance)
            {
                // Only controls whose built properties already carry the flag are changed, so no
                // key is added to other controls.
                if (e.Control.ContainsKey("mustinput"))
                {
                    e.Control["mustinput"] = false;
                }
            }
        }

        public override void CreateMainMenu(BarDataManager bar)
        {
        }
    }
}
