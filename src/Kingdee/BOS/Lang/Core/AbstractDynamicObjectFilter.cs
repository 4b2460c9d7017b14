using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Lang.Core
{
    /// <summary>
    /// Picks rows out of a selection; this base keeps every row.
    /// </summary>
    public class AbstractDynamicObjectFilter
    {
        public virtual bool Filter(DynamicObject row)
        {
            return true;
        }
    }
}
