using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Word rows of code strings and preset data for a locale pair.
    /// </summary>
    public static class MulLangGetDataServiceHelper
    {
        public static DynamicObjectCollection GetTranlateItemData_ForCodeTip2(Context ctx, string subSystemId, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            throw new NotImplementedException();
        }

        public static DynamicObjectCollection GetTranlateItemData_ForCodeTipNew(Context ctx, string fid, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            throw new NotImplementedException();
        }

        public static DynamicObjectCollection GetTranlateItemData_ForInitData(Context ctx, string nodeId, int sourceLocaleId, int destLocaleId, FilterParameter filter = null)
        {
            throw new NotImplementedException();
        }
    }
}
