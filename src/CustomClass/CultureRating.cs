/*
 * Pairs a culture with a float rating; CultureRecord keeps a list of these.
 */
using TaleWorlds.CampaignSystem;

namespace ChangingCulture.CustomClass
{
	class CultureRating
	{
		internal CultureObject culture;
		internal float rating;

		public CultureRating(CultureObject culture, float rating)
		{
			this.culture = culture;
			this.rating = rating;
		}
	}
}
