using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void FirstStartShowsWelcomeThenAllInvestments()
	{
		TestWorld.Start();
		TestWorld.RunUntil(() => TestWorld.Shows("Welcome"));
		TestWorld.Click("Continue");
		TestWorld.RunUntil(() => TestWorld.Shows("Pick an investment"));
		TestWorld.RunUntil(() => TestWorld.Shows("alpha_logo") && TestWorld.Shows("beta_logo"));
	}
}
