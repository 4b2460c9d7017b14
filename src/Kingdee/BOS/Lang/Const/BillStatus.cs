namespace Kingdee.BOS.Lang.Const
{
    /// <summary>
    /// Status values of a translation entry: DocumentStatus "C" is approved, InvalideStatus "B"
    /// is forbidden.
    /// </summary>
    public static class BillStatus
    {
        public const string Approved = "C";
        public const string Forbid = "B";
    }
}
