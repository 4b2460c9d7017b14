/*
 * Two decorators rewrite a form's plug-in list before it is built. TranslatableDecorator adds the
 * translatable builder plug-in, switches off every existing form plug-in, and then adds the
 * translatable edit plug-in. The disabled-function decorator switches off both form and builder
 * plug-ins before adding its own builder.
 */
using System.Linq;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Lang.Core;

namespace Kingdee.BOS.Lang.PlugIn
{
    public class TranslatableDecorator : FormDecorator
    {
        public override void Decorate(Form form)
        {
            var plugIn = new Kingdee.BOS.Core.Metadata.FormElement.PlugIn() { ClassName = "Kingdee.BOS.Lang.PlugIn.TranslatableFormBuilderPlugin,Kingdee.BOS.Lang.PlugIn", IsEnabled = true };
            form.WebFormBuilderPlugins.Add(plugIn);

            // Existing builder plug-ins are left enabled here; only form plug-ins are switched
            // off.
            foreach (var item in form.FormPlugins)
            {
                item.IsEnabled = false;
            }

            // Added after the disable loop, so it is the one form plug-in that stays enabled.
            plugIn = new Kingdee.BOS.Core.Metadata.FormElement.PlugIn() { ClassName = "Kingdee.BOS.Lang.PlugIn.TranslatableFormEditPlugIn,Kingdee.BOS.Lang.PlugIn", IsEnabled = true };
            form.FormPlugins.Add(plugIn);
        }
    }

    /// <summary>
    /// Disables every form and builder plug-in so business logic does not run on the form, and
    /// builds it with the disabled-function builder.
    /// </summary>
    public class DisableBizFuncDecorator : FormDecorator
    {
        public override void Decorate(Form form)
        {
            foreach (var item in form.FormPlugins.Concat(form.WebFormBuilderPlugins))
            {
                item.IsEnabled = false;
            }
            // Added after the loop so that the new builder is not switched off with the rest.
            form.WebFormBuilderPlugins.Add(new Kingdee.BOS.Core.Metadata.FormElement.PlugIn() { ClassName = "Kingdee.BOS.Lang.PlugIn.DisabledFuncBuilderPlugin,Kingdee.BOS.Lang.PlugIn", IsEnabled = true });
        }
    }
}
