/*
 * Holds the mod's settings as a plain object that Newtonsoft.Json fills from JSON, with each
 * property bound to the camelCase key named in its JsonProperty attribute.
 */
using Newtonsoft.Json;
using TaleWorlds.CampaignSystem;

namespace ChangingCulture
{
	/// <summary>
	/// Keys absent from the JSON leave their properties at the type defaults: false for the flags,
	/// 0 for the numbers and null for the array.
	/// </summary>
	class Config
	{
		[JsonProperty("enableManuallyChangePlayerClanCulture")]
		public bool EnableManuallyChangePlayerClanCulture { get; set; }
		[JsonProperty("enableManuallyChangePlayerKingdomCulture")]
		public bool EnableManuallyChangePlayerKingdomCulture { get; set; }
		[JsonProperty("enableChangeKingdomCulture")]
		public bool EnableChangeKingdomCulture { get; set; }
		[JsonProperty("enableChangeClanCulture")]
		public bool EnableChangeClanCulture { get; set; }
		[JsonProperty("enablePlayerClanChangeCulture")]
		public bool EnablePlayerClanChangeCulture { get; set; }
		[JsonProperty("playerClanAskChangingInterval")]
		public int PlayerClanAskChangingInterval { get; set; }
		[JsonProperty("enableChangeSettlementCulture")]
		public bool EnableChangeSettlementCulture { get; set; }
		[JsonProperty("dailyChangeMode")]
		public bool DailyChangeMode { get; set; }
		[JsonProperty("affectPoint")]
		public float AffectPoint { get; set; }
		[JsonProperty("eliteTroopProb")]
		public int EliteTroopProb { get; set; }
		[JsonProperty("playerFactionOnly")]
		public bool PlayerFactionOnly { get; set; }
		/// <summary>
		/// When this key is missing the array stays null rather than empty, so code reading it must
		/// handle null.
		/// </summary>
		[JsonProperty("cultureVolunteerId")]
		public CustomClass.CultureVolunteers[] CultureVolunteerId { get; set; }
	}
}
