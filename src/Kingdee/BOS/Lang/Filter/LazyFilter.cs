using Kingdee.BOS.Lang.Core;

namespace Kingdee.BOS.Lang.Filter
{
    /// <summary>
    /// Keeps every selected row, whatever its status.
    /// </summary>
    public class LazyFilter : AbstractDynamicObjectFilter
    {
    }
}
