namespace Kingdee.BOS.Lang.Const
{
    /// <summary>
    /// Site-relative folders for exported files.
    /// </summary>
    public static class KeyConst
    {
        public const string FILEUPLOADSERVICES_PATH = "FileUpLoadServices";
        public const string TEMPFILEPATH = "TempfilePath";
    }
}
