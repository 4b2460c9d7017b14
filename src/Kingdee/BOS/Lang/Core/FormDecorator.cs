using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Lang.Core
{
    /// <summary>
    /// Changes a copy of a form's metadata before the form is shown for translation.
    /// </summary>
    public abstract class FormDecorator
    {
        public abstract void Decorate(Form form);
    }
}
