using Xunit;

public class SmokeTest
{
    [Fact]
    public void Builds() { Assert.NotNull(typeof(Kingdee.BOS.Lang.PlugIn.MainConsole.MLSystemProxy)); }
}
