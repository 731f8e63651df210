using UnityEngine;
using Xunit;

public class StartTests
{
	/// <summary>Welcome, pick from all, toggles, save; the next start picks from the saved choice; "+" picks from all again.</summary>
	[Fact]
	public void FirstStartShowsWelcomeThenAllInvestmentsAndTheSavedPickOpensTheNextStart()
	{
		// The folder is kept so that the second start reads the prefs this start saves.
		string folder = TestWorld.Start();
		TestWorld.RunUntil(() => TestWorld.Shows("Welcome"));
		TestWorld.Click("Continue");
		TestWorld.RunUntil(() => TestWorld.Shows("Pick an investment"));
		TestWorld.RunUntil(() => TestWorld.Shows("alpha_logo") && TestWorld.Shows("beta_logo") && TestWorld.Shows("RiverView_Loading_Small"));
		// Nothing is ticked yet, so Save starts grey.
		Assert.Equal(Color.grey, TestWorld.Item("Save").TextColor);

		// ticking Green Park enables Alpha Homes; unticking its last investment disables it and Save goes grey again
		TestWorld.Click("GreenPark_Loading_Small");
		Assert.True(XmlDataManager.IsDeveloperActive(0));
		Assert.NotEqual(Color.grey, TestWorld.Item("Save").TextColor);
		TestWorld.Click("GreenPark_Loading_Small");
		// Unticking the only ticked investment sets developer 0's enabled value back to -1.
		Assert.Equal(-1, XmlDataManager.GetDeveloperEnabledValue(0));
		Assert.Equal(Color.grey, TestWorld.Item("Save").TextColor);
		TestWorld.Click("Save");
		// Clicking a grey Save must leave the picker on screen.
		Assert.True(TestWorld.Shows("Save"), "a grey Save saves nothing");
		TestWorld.Click("GreenPark_Loading_Small");
		TestWorld.Click("Save");
		TestWorld.RunUntil(() => TestWorld.Shows("addDevIcon") && TestWorld.Shows("GreenPark_Loading_Small"));
		Assert.False(TestWorld.Shows("Save"));

		// quit and start again on the same prefs: pick from the selected investments only
		TestWorld.Start(folder);
		TestWorld.RunUntil(() => TestWorld.Shows("GreenPark_Loading_Small") && TestWorld.Shows("Green Park"));
		Assert.False(TestWorld.Shows("Welcome"));
		Assert.False(TestWorld.Shows("beta_logo"));
		Assert.False(TestWorld.Shows("RiverView_Loading_Small"));

		// "+": pick from all again (no welcome), with the other developers' logos and icons
		TestWorld.Click("addDevIcon");
		TestWorld.RunUntil(() => TestWorld.Shows("Save") && TestWorld.Shows("beta_logo") && TestWorld.Shows("RiverView_Loading_Small"));
		Assert.False(TestWorld.Shows("Welcome"));
		// The check covers both starts.
		Assert.Empty(Engine.Errors);
	}
}
