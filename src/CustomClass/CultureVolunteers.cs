/*
 * Pairs a culture id string with an array of troop id strings.
 */
namespace ChangingCulture.CustomClass
{
	class CultureVolunteers
	{
		internal string cultureId;
		internal string[] troopIds;

		public CultureVolunteers(string cultureId, string[] troopIds)
		{
			this.cultureId = cultureId;
			this.troopIds = troopIds;
		}
	}
}
