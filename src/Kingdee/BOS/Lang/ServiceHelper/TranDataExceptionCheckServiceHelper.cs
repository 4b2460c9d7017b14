using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Checks of translation data: translations with Chinese left, changed sources and differing translations.
    /// </summary>
    public static class TranDataExceptionCheckServiceHelper
    {
        public static TreeNode GetTranDataExceptionTreeRootNode(Context ctx, int sourceLocaleId, int destLocaleId)
        {
            throw new NotImplementedException();
        }

        public static DynamicObject[] LoadTranHaveChinese(Context ctx, int sourceLocaleId, int destLocaleId, LangEnums.ResSourceType resSourceType, int maxRows)
        {
            throw new NotImplementedException();
        }

        public static DynamicObjectCollection GetTranSourceValueChange(Context ctx, int sourceLocaleId, int destLocaleId, LangEnums.ResSourceType resSourceType, int maxRows)
        {
            throw new NotImplementedException();
        }

        public static DynamicObject[] LoadTranDestValueDiff(Context ctx, int sourceLocaleId, int destLocaleId, LangEnums.ResSourceType resSourceType, string key, int maxRows)
        {
            throw new NotImplementedException();
        }
    }
}
