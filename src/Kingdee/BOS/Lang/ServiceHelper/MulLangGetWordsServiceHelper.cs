using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Rows of the common and domain word banks for a locale pair.
    /// </summary>
    public static class MulLangGetWordsServiceHelper
    {
        public static DynamicObjectCollection GetWordsItemData_ForCommond(Context ctx, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            throw new NotImplementedException();
        }

        public static DynamicObjectCollection GetWordsItemData_ForDommain(Context ctx, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            throw new NotImplementedException();
        }
    }
}
