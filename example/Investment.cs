using UnityEngine;

public static partial class Scenes
{
	public const string InvestmentSceneName = "GreenPark";

	static void BuildInvestment()
	{
	}
}
