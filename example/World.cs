// Reads a world file into the stand-in game's objects:
// <world>
//   <culture id name basic elite> <troop id name tier/> </culture>
//   <kingdom id name culture> <clan/> ... </kingdom>   (its first clan's leader rules it)
//   <clan id name culture lords="1" player="true"> <town|castle id name culture> <notable id culture/> <village id name culture/> </town> </clan>
// </world>
// A missing culture is that of the nearest enclosing element that has one; a missing name is the id.
using System.Linq;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

public static class World
{
	private static MBObjectManager Objects => MBObjectManager.Instance;

	public static void Load(XElement world)
	{
		MBObjectManager.Init();
		foreach (XElement element in world.Elements("culture"))
		{
			CultureObject culture = Objects.RegisterObject(new CultureObject { StringId = Id(element), Name = Name(element) });
			foreach (XElement troop in element.Elements("troop"))
			{
				Objects.RegisterObject(new CharacterObject { StringId = Id(troop), Name = Name(troop), Culture = culture, Tier = (int)troop.Attribute("tier") });
			}
			culture.BasicTroop = Objects.GetObject<CharacterObject>((string)element.Attribute("basic"));
			culture.EliteBasicTroop = Objects.GetObject<CharacterObject>((string)element.Attribute("elite"));
		}
		foreach (XElement element in world.Elements("kingdom"))
		{
			Kingdom kingdom = Objects.RegisterObject(new Kingdom(Culture(element)) { StringId = Id(element), Name = Name(element) });
			foreach (XElement clan in element.Elements("clan"))
			{
				LoadClan(clan, kingdom);
			}
		}
		foreach (XElement clan in world.Elements("clan"))
		{
			LoadClan(clan, null);
		}
	}

	private static void LoadClan(XElement element, Kingdom kingdom)
	{
		Clan clan = Objects.RegisterObject(new Clan { StringId = Id(element), Name = Name(element), Culture = Culture(element), Kingdom = kingdom });
		for (int i = 1; i <= ((int?)element.Attribute("lords") ?? 1); i++)
		{
			clan.Lords.Add(new Hero { StringId = clan.StringId + "_lord" + i, Culture = clan.Culture });
		}
		if ((bool?)element.Attribute("player") == true)
		{
			Clan.PlayerClan = clan;
			Hero.MainHero = clan.Leader;
		}
		if (kingdom != null && kingdom.Leader == null)
		{
			kingdom.Leader = clan.Leader;
		}
		foreach (XElement place in element.Elements())
		{
			Settlement settlement = LoadSettlement(place);
			settlement.OwnerClan = clan;
			settlement.IsTown = place.Name == "town";
			settlement.IsCastle = place.Name == "castle";
			foreach (XElement village in place.Elements("village"))
			{
				LoadSettlement(village).BindTo(settlement);
			}
		}
	}

	private static Settlement LoadSettlement(XElement element)
	{
		Settlement settlement = Objects.RegisterObject(new Settlement { StringId = Id(element), Name = Name(element), Culture = Culture(element) });
		settlement.Notables.AddRange(element.Elements("notable").Select(x => new Hero { StringId = Id(x), Culture = Culture(x) }));
		return settlement;
	}

	private static string Id(XElement element) => (string)element.Attribute("id");

	private static TextObject Name(XElement element) => new TextObject((string)element.Attribute("name") ?? Id(element));

	private static CultureObject Culture(XElement element) => Objects.GetObject<CultureObject>(element.AncestorsAndSelf().Select(x => (string)x.Attribute("culture")).First(x => x != null));
}
