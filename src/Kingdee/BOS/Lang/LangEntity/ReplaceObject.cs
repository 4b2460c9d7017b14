namespace Kingdee.BOS.Lang.LangEntity
{
    /// <summary>
    /// The options of a find-and-replace.
    /// </summary>
    public class ReplaceObject
    {
        public string SearchText { get; set; }

        public string ReplaceText { get; set; }

        public bool IsMatchCase { get; set; }

        public bool IsMatchWhole { get; set; }
    }
}
