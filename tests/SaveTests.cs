/*
 * Checks the record file that a save writes beside the campaign saves, named after the campaign
 * id, and that a campaign started again with the same id reads it back. PauseAndSave plays eleven
 * days, pauses town A on the open report screen and saves, leaving that screen open. RatingPopUps
 * then reads town A's, the clan's and the kingdom's rating pop-ups in that order, answering each
 * with "yes".
 */
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using Xunit;

public class SaveTests
{
	/// <summary>
	/// Oleg's Sturgian clan of three lords sits beside the player clan, and after eleven days the
	/// record holds the kingdom at Sturgia.
	/// </summary>
	private const string World = "<kingdom id='north' culture='empire'><clan id='player' player='true'><town id='a' name='A' culture='sturgia'><village id='av'/></town>"
		+ "<town id='b' name='B' culture='sturgia'/></clan><clan id='oleg' culture='sturgia' lords='3'/></kingdom>";

	/// <summary>
	/// After eleven days the kingdom and both towns have changed culture; town A is paused, then the
	/// campaign saved.
	/// </summary>
	private static string PauseAndSave()
	{
		Play.Start(World);
		// The days run before the pause, so the cultures have already changed when town A is
		// paused and saved.
		Play.Run("days 11", "option town_keep view_culture_rating_menu_option", "click PauseResumeSettlement1", "save");
		return Campaign.Current.UniqueGameId;
	}

	private static string[] RatingPopUps()
	{
		return new[] { "ViewSettlement1CultureRating", "ViewClanCultureRating", "ViewKingdomCultureRating" }.Select(x =>
		{
			Play.Run("click " + x);
			string text = Play.PopUp;
			Play.Run("yes");
			return text;
		}).ToArray();
	}

	[Fact]
	public void ASaveWritesEachCultureRatingsAndPause()
	{
		PauseAndSave();
		Play.Run("click Close");

		XElement record = XElement.Load(Play.RecordFile);
		// Kingdoms and clans carry no isPause attribute, which leaves the trailing space; the
		// paused town passes its true flag to its village.
		Assert.Equal(new[] { "kingdom north sturgia ", "clan player empire ", "clan oleg sturgia ", "settlement a empire true", "settlement av empire true", "settlement b empire false" },
			record.Elements().Select(x => $"{x.Name} {x.Attribute("id").Value} {x.Attribute("culture").Value} {x.Attribute("isPause")?.Value}"));
		Assert.Equal("vlandia=\"0\" sturgia=\"55\" empire=\"45\"", string.Join(" ", record.Element("kingdom").Element("rating").Attributes()));
		// Town B's rating after eleven days is the kingdom's mirrored: Sturgia 45, Empire 55.
		Assert.Equal("vlandia=\"0\" sturgia=\"45\" empire=\"55\"", string.Join(" ", record.Elements("settlement").Last().Element("rating").Attributes()));
	}

	[Fact]
	public void TheSameCampaignStartedAgainGetsBackItsRecords()
	{
		string campaignId = PauseAndSave();
		string[] ratings = RatingPopUps();
		Play.Run("click Close");
		// A fractional affectPoint saves fractional ratings; the game may run with a comma decimal separator.
		XElement record = XElement.Load(Play.RecordFile);
		// Writes the value the invariant way with a dot, so the reload under de-DE below shows the
		// record is read apart from the current culture.
		record.Element("settlement").Element("rating").SetAttributeValue("empire", 55.5f);
		record.Save(Play.RecordFile);
		ratings[0] = ratings[0].Replace("Empire: 55", "Empire: 55.5");
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Play.Start(World, campaignId);
		}
		finally
		{
			// Restored in finally so a failed start cannot leave later tests running under de-DE.
			CultureInfo.CurrentCulture = culture;
		}

		// The world file still gives the towns Sturgia; Empire here comes from the record.
		Assert.Equal(new[] { "empire", "empire", "empire" }, new[] { "a", "av", "b" }.Select(x => Play.Find<Settlement>(x).Culture.StringId));
		Assert.Equal("sturgia", Kingdom.All.Single().Culture.StringId);
		Play.Run("option town_keep view_culture_rating_menu_option");
		Assert.Equal("Resume", Program.Screen.GetValue("PauseResumeButton1String"));
		Assert.Equal(ratings, RatingPopUps());
		Play.Run("click Close");
	}

	[Fact]
	public void AKingdomFoundedDuringTheCampaignHasItsRatingsAtOnce()
	{
		Play.Start("<clan id='player' culture='empire' player='true'><town id='a'/></clan>");

		// The player clan starts with no kingdom; the new kingdom's rating can be shown at once,
		// all Empire like its founding clan.
		Play.Run("kingdom founded player", "option town_keep view_culture_rating_menu_option", "click ViewKingdomCultureRating");

		Assert.Equal("Vlandia: 0\nSturgia: 0\nEmpire: 100\n", Play.PopUp);
		Play.Run("yes", "click Close");
	}
}
