namespace Kingdee.BOS.Lang.Util
{
    /// <summary>
    /// Constants of the translation tool (imported statically; none is read yet).
    /// </summary>
    public static class Constants
    {
    }
}
