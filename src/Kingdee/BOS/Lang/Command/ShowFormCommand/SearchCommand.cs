using System.Collections.Generic;
using Kingdee.BOS.Lang.Enum;
using Kingdee.BOS.Lang.LangEntity;

namespace Kingdee.BOS.Lang.Command.ShowFormCommand
{
    /// <summary>
    /// Opens the bilingual search for entries of the given kind.
    /// </summary>
    public class SearchCommand : AbstractShowFormCommand
    {
        private readonly LangEnums.ResSourceType _resSourceType;

        public SearchCommand(LangEnums.ResSourceType resSourceType)
        {
            _resSourceType = resSourceType;
        }

        protected override string FormId => FormIdConst.BOS_LangSearch;

        protected override void SetCustomParams(Dictionary<string, object> customParams, LangToolContext ctx)
        {
            customParams.Add("ResSourceType", ((int)_resSourceType).ToString());
        }
    }

    /// <summary>
    /// Opens the filter of the view's list form; the chosen FilterParameter comes back as the
    /// form result.
    /// </summary>
    public class FilterCommand : AbstractShowFormCommand
    {
        public Dictionary<string, object> CustomParams { get; set; }

        protected override string FormId => FormIdConst.BOS_LangFilter;

        protected override void SetCustomParams(Dictionary<string, object> customParams, LangToolContext ctx)
        {
            customParams.Add("billFormID", ctx.ListFormID);
            // The filter shows its custom tab, which takes the custom values, only for the Domain kind.
            LangEnums.ResSourceType type = CustomParams != null ? LangEnums.ResSourceType.Domain : ctx.ResSourceType;
            customParams.Add("resSourceType", ((int)type).ToString());
            if (CustomParams != null)
            {
                foreach (var kv in CustomParams)
                {
                    customParams[kv.Key] = kv.Value;
                }
            }
        }
    }
}
