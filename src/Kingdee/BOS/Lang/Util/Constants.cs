namespace Kingdee.BOS.Lang.Util
{
    /// <summary>
    /// Constants of the translation tool (imported statically; it declares none).
    /// </summary>
    public static class Constants
    {
    }
}
