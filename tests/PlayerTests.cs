/*
 * Drives the module's culture menus and report screen through the example's commands, then checks
 * the open inquiry, the cultures and the screen's bound values. Each test builds a fresh world
 * with Play.Start and issues commands with Play.Run, in the order a player would click them. Shown
 * reads the report screen and only works while that screen is open. Each test ends by answering
 * any pop-up with "yes" and closing the screen, so the next test starts without them.
 */
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ScreenSystem;
using Xunit;

public class PlayerTests
{
	/// <summary>
	/// Reads one bound value of the open report screen by its property name; a property with no
	/// settlement behind it comes back null.
	/// </summary>
	private static object Shown(string property) => Program.Screen.GetValue(property);

	[Fact]
	public void ThePlayerPicksTheClanCulture()
	{
		// The player clan is a vassal under the ruler clan, so the keep offers the clan culture
		// option rather than the kingdom one.
		Play.Start("<kingdom id='west' culture='vlandia'><clan id='ruler'/><clan id='player' culture='empire' player='true'/></kingdom>");

		Play.Run("option town_keep force_change_player_clan_culture_menu_option");
		MultiSelectionInquiryData selection = Assert.IsType<MultiSelectionInquiryData>(InformationManager.OpenInquiry);
		Assert.Equal("Current: Empire", selection.DescriptionText);
		// The choices are the cultures other than the clan's current one, in the order of
		// Play.Cultures; Empire is left out because the clan already has it.
		Assert.Equal(new[] { "vlandia", "sturgia" }, selection.InquiryElements.Select(x => x.Title));
		// Declining closes the selection and leaves the clan culture as it was.
		Play.Run("no");
		Assert.Null(InformationManager.OpenInquiry);
		Assert.Equal("empire", Clan.PlayerClan.Culture.StringId);

		Play.Run("option castle force_change_player_clan_culture_menu_option", "pick sturgia", "option castle view_culture_rating_menu_option", "click ViewClanCultureRating");
		Assert.Equal("sturgia", Clan.PlayerClan.Culture.StringId);
		// Picking a culture sets the clan's rating wholly to it: Sturgia 100, the others 0.
		Assert.Equal("Vlandia: 0\nSturgia: 100\nEmpire: 0\n", Play.PopUp);
		Play.Run("yes", "click Close");
	}

	[Fact]
	public void TheRulerPicksTheKingdomCulture()
	{
		// The player clan is the kingdom's only clan, so it rules, and the castle menu offers the
		// kingdom option in place of the clan one.
		Play.Start("<kingdom id='west' name='West' culture='vlandia'><clan id='player' culture='empire' player='true'/></kingdom>");
		Assert.Equal(new[] { "force_change_player_kingdom_culture_menu_option", "view_culture_rating_menu_option" }, Campaign.Current.GetMenuOptions("castle").Select(x => x.OptionId));

		Play.Run("option castle force_change_player_kingdom_culture_menu_option");
		MultiSelectionInquiryData selection = Assert.IsType<MultiSelectionInquiryData>(InformationManager.OpenInquiry);
		Assert.Equal("Current: Vlandia", selection.DescriptionText);
		Assert.Equal(new[] { "sturgia", "empire" }, selection.InquiryElements.Select(x => x.Title));

		// The pick prints the change of the kingdom's culture and sets the kingdom rating wholly
		// to Empire.
		Assert.Contains("West has changed culture from Vlandia to Empire", Play.Run("pick empire", "option castle view_culture_rating_menu_option", "click ViewKingdomCultureRating"));
		Assert.Equal("Vlandia: 0\nSturgia: 0\nEmpire: 100\n", Play.PopUp);
		Play.Run("yes", "click Close");
	}

	[Fact]
	public void TheReportPagesThroughTownsAndCastles()
	{
		// Six towns A to F and one castle G; with five rows to a page, page 1 ends at E and page 2
		// holds only F.
		string towns = string.Concat("ABCDEF".Select(x => $"<town id='{x}' name='{x}'/>"));
		Play.Start($"<clan id='player' culture='empire' player='true'><castle id='G' name='G' culture='vlandia'/>{towns}</clan>".Replace("<town", "<town culture='sturgia'"));

		// PrevPage is disabled on page 1, so the click leaves the report there; each town of
		// Sturgia shows Empire, the owning clan's culture, as the culture it moves toward.
		Play.Run("option town_keep view_culture_rating_menu_option", "click PrevPage");
		Assert.Equal(new object[] { "A", "Current: Sturgia", "Toward: Empire", "E", "1", false, true }, new[] { "Settlement1", "Settlement1CurrentCulture", "Settlement1TowardCulture", "Settlement5", "CurrentPage", "PrevPageEnable", "NextPageEnable" }.Select(Shown));
		Play.Run("click ViewSettlement1CultureRating");
		Assert.Equal("Vlandia: 0\nSturgia: 100\nEmpire: 0\n", Play.PopUp);

		Play.Run("yes", "click NextPage");
		// Page 2 has one row: the second row is empty and its pause button hidden.
		Assert.Equal(new object[] { "F", null, false, "2", true, false }, new[] { "Settlement1", "Settlement2", "PauseResumeButton2", "CurrentPage", "PrevPageEnable", "NextPageEnable" }.Select(Shown));
		Play.Run("click Castle");
		// Switching to castles lists G and starts again on page 1.
		Assert.Equal(new object[] { "G", "Current: Vlandia", "1" }, new[] { "Settlement1", "Settlement1CurrentCulture", "CurrentPage" }.Select(Shown));

		Play.Run("click Close");
		Assert.Empty(ScreenManager.TopScreen.Layers);
	}

	[Fact]
	public void APausedTownAndItsVillagesKeepTheirCulture()
	{
		Play.Start("<clan id='player' culture='empire' player='true'><town id='a' name='A' culture='sturgia'><village id='av' name='Av'/></town><town id='b' name='B' culture='sturgia'/></clan>");

		// After eleven days the unpaused town B has turned Empire while paused town A and its
		// village Av keep Sturgia.
		Play.Run("option town_keep view_culture_rating_menu_option", "click PauseResumeSettlement1", "days 11");
		Assert.Equal("Resume", Shown("PauseResumeButton1String"));
		Assert.Equal(new[] { "sturgia", "sturgia", "empire" }, new[] { "a", "av", "b" }.Select(x => Play.Find<Settlement>(x).Culture.StringId));

		Play.Run("click PauseResumeSettlement1", "days 11");
		Assert.Equal("Pause", Shown("PauseResumeButton1String"));
		// Once resumed, A and its village Av both change in the next eleven days.
		Assert.Equal(new[] { "empire", "empire" }, new[] { "a", "av" }.Select(x => Play.Find<Settlement>(x).Culture.StringId));
		Play.Run("click Close");
	}
}
