using Xunit;

public class StartTest : GameTest
{
	[Fact]
	public void StartsOnTheMainMenuAndReturnOpensTheStartScreen()
	{
		Assert.StartsWith("screen: mainMenuScreen\n", Scene.Print());
		Assert.Contains("startGameScreenHeaderLabel: LEVELS FINISHED 0", Run("key Return"));
	}
}
