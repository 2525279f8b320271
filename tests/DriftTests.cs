/*
 * Plays small worlds through the Play helper and checks culture drift. After enough days a
 * kingdom, a town, its notable and a clan each take a new culture and report it. Ratings written
 * on save stay between 0 and 100, and filled volunteer slots hold only the two asserted imperial
 * troops. The player clan is asked before its culture changes, and a no delays the change.
 */
using System.Linq;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Library;
using Xunit;

public class DriftTests
{
	[Fact]
	public void SettlementsClansAndKingdomsTakeTheirRulersCultures()
	{
		Play.Start("<clan id='player' culture='vlandia' player='true'/><kingdom id='north' name='North' culture='empire'>"
			+ "<clan id='varin' name='Varin'><town id='aldmere' name='Aldmere' culture='sturgia'><notable id='elder'/></town></clan>"
			+ "<clan id='oleg' culture='sturgia' lords='3'/></kingdom>");

		// Eleven days are enough for North and Aldmere to change, and Oleg still has Sturgia at
		// that point. Varin's change is reported only within the next nine days, by day 20.
		string output = Play.Run("days 11");

		Assert.Contains("North has changed culture from Empire to Sturgia", output);
		Assert.Contains("Aldmere has changed culture from Sturgia to Empire", output);
		Hero elder = Play.Find<Settlement>("aldmere").Notables.Single();
		Assert.Equal("empire", elder.Culture.StringId);
		Assert.Equal(6, elder.VolunteerTypes.Length);
		Assert.All(elder.VolunteerTypes.Where(x => x != null), x => Assert.Equal("empire", x.Culture.StringId));
		Assert.Equal("sturgia", Play.Find<Clan>("oleg").Culture.StringId);

		Assert.Contains("Varin has changed culture from Empire to Sturgia", Play.Run("days 9"));
	}

	[Fact]
	public void RatingsStayWithinBoundsAndVolunteersFollowTheConfig()
	{
		string notables = string.Concat(Enumerable.Range(0, 20).Select(i => $"<notable id='n{i}'/>"));
		Play.Start($"<kingdom id='north' culture='empire'><clan id='player' player='true'><town id='aldmere' culture='sturgia'>{notables}</town></clan>"
			+ "<clan id='oleg' culture='sturgia' lords='3'/></kingdom>");

		Play.Run("days 30", "save");

		Assert.All(XDocument.Load(Play.RecordFile).Descendants("rating").Attributes(), x => Assert.InRange(float.Parse(x.Value), 0, 100));
		CharacterObject[] volunteers = Play.Find<Settlement>("aldmere").Notables.SelectMany(x => x.VolunteerTypes).ToArray();
		// Twenty notables with six volunteer slots each make 120 slots, and at least one of them
		// must be filled.
		Assert.Equal(120, volunteers.Length);
		Assert.Contains(volunteers, x => x != null);
		Assert.All(volunteers.Where(x => x != null), x => Assert.Contains(x.StringId, new[] { "imperial_recruit", "imperial_noble_cavalry" }));
	}

	[Fact]
	public void ThePlayerIsAskedAndNoWaitsTheInterval()
	{
		Play.Start("<kingdom id='west' culture='vlandia'><clan id='ruler' lords='2'/><clan id='player' name='Player' culture='empire' player='true'/></kingdom>");

		Play.Run("days 10");
		InquiryData prompt = Assert.IsType<InquiryData>(InformationManager.OpenInquiry);
		Assert.Equal("Empire -> Vlandia", prompt.Text);

		// Answering no closes the prompt. Two days later it has not reopened and the player clan
		// keeps Empire.
		Play.Run("no", "days 2");
		Assert.Null(InformationManager.OpenInquiry);
		Assert.Equal("empire", Clan.PlayerClan.Culture.StringId);

		// After one more day, day 13, the yes that follows applies the change, so the prompt is
		// expected to be back by then.
		Play.Run("days 1");
		Assert.Contains("Player has changed culture from Empire to Vlandia", Play.Run("yes"));
		Assert.Equal("vlandia", Clan.PlayerClan.Culture.StringId);
	}
}
