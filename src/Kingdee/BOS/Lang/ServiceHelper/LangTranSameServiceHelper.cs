using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Lang.ServiceHelper
{
    /// <summary>
    /// Translated words with the same source text, used to fill untranslated ones.
    /// </summary>
    public static class LangTranSameServiceHelper
    {
        public static DynamicObject[] GetTranlateSameData_ForCodeTip(Context ctx, string subSystemId, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            throw new NotImplementedException();
        }

        public static DynamicObject[] GetTranlateSameData_ForInitData(Context ctx, string nodeId, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            throw new NotImplementedException();
        }

        public static DynamicObject[] GetTranlateSameData_ForMeta(Context ctx, string metaDataId, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            throw new NotImplementedException();
        }

        public static DynamicObject[] GetTranlateSameData_ForXml(Context ctx, int modelTypeId, string xmlDataId, int sourceLocaleId, int destLocaleId, FilterParameter filter)
        {
            throw new NotImplementedException();
        }

        public static DynamicObject[] GetTranlateSameDataBySourceValue(Context ctx, Dictionary<int, string> sourceValues, int sourceLocaleId, int destLocaleId, LangEnums.ResSourceType resSourceType)
        {
            throw new NotImplementedException();
        }
    }
}
