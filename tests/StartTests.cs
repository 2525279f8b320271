/*
 * Checks how the module loads its config and what each campaign gets from it. The config test
 * loads a copy of the built module with an edited config.json and puts back the list of loaded
 * modules afterward, so later tests keep the module as built. The other tests check the behavior's
 * start message, its record file and its menu options.
 */
using System;
using System.IO;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Xunit;

public class StartTests
{
	private const string VassalWorld = "<kingdom id='west' culture='vlandia'><clan id='ruler'/><clan id='player' culture='empire' player='true'><castle id='keep'/></clan></kingdom>";

	[Fact]
	public void LoadReadsTheConfigBesideTheDllAndFailsOnAMalformedOne()
	{
		// Running no commands still runs Play's static constructor, so the built module is in
		// Loaded before that list is set aside.
		Play.Run(); // the module as built is loaded first
		string copy = Path.Combine(Path.GetTempPath(), "ChangingCulture-" + Guid.NewGuid());
		foreach (string file in Directory.GetFiles(Program.ModuleFolder, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(copy, Path.GetRelativePath(Program.ModuleFolder, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		string config = Path.Combine(copy, "bin", "Win64_Shipping_Client", "config.json");
		// With the player clan option turned off, only the report option stays in the keep menu.
		File.WriteAllText(config, File.ReadAllText(config).Replace("\"enableManuallyChangePlayerClanCulture\": true", "\"enableManuallyChangePlayerClanCulture\": false"));
		MBSubModuleBase[] loaded = MBSubModuleBase.Loaded.ToArray();
		MBSubModuleBase.Loaded.Clear();
		try
		{
			MBSubModuleBase.LoadModule(copy);
			Play.Start(VassalWorld);
			Assert.Equal(new[] { "view_culture_rating_menu_option" }, Campaign.Current.GetMenuOptions("town_keep").Select(x => x.OptionId));

			// Truncated JSON makes the load throw with this message.
			File.WriteAllText(config, "{ \"affectPoint\": ");
			Assert.Equal("Config Encounter Errors.", Assert.Throws<Exception>(() => MBSubModuleBase.LoadModule(copy)).Message);
		}
		finally
		{
			MBSubModuleBase.Loaded.Clear();
			MBSubModuleBase.Loaded.AddRange(loaded);
			Directory.Delete(copy, true);
		}
	}

	[Fact]
	public void ACampaignGetsTheBehaviorItsRecordFileAndMenuOptions()
	{
		string output = Play.Start(VassalWorld);

		Assert.Contains("ChangingCulture OnGameStart", output);
		Assert.True(File.Exists(Play.RecordFile));
		Assert.Contains("force_change_player_clan_culture_menu_option: Change Player Clan Culture\nview_culture_rating_menu_option: View Culture Report", Play.Run("menu town_keep"));
		// The castle menu lists the same options as the keep menu.
		Assert.Equal(Play.Run("menu town_keep"), Play.Run("menu castle"));
	}

	[Fact]
	public void AnotherGameTypeGetsNoBehavior()
	{
		CampaignGameStarter starter = new CampaignGameStarter();

		// A game whose type is a plain object still logs the start message, but no behavior is
		// added to the starter.
		string output = Play.Output(() => MBSubModuleBase.StartGame(new Game(new object()), starter));

		Assert.Contains("ChangingCulture OnGameStart", output);
		Assert.Empty(starter.Behaviors);
	}
}
