/*
 * With nothing saved, building the game lands on the title screen and logs no exception.
 */
using Xunit;

public class HostTests
{
    [Fact]
    public void WithoutSavedSessionTheGameStartsOnTheTitleScreen() => World.Play(static url =>
    {
        Host.Build(url);
        Assert.StartsWith("TitleScreen:", Host.Show());
        World.AssertNoExceptions();
    });
}
