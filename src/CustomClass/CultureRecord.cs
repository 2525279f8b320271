/*
 * Holds the culture state kept for one game object: the culture it started with, its current
 * culture, its list of culture ratings and a pause flag.
 */
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.ObjectSystem;

namespace ChangingCulture.CustomClass
{
	class CultureRecord
	{
		internal MBObjectBase mbObject;
		internal CultureObject originCulture;
		internal CultureObject currentCulture;
		internal List<CultureRating> culturesRating;
		/// <summary>
		/// SettlementVM flips this flag to pause or resume a settlement together with its matched
		/// villages.
		/// </summary>
		internal bool isPause;

		public CultureRecord(MBObjectBase mbObject, CultureObject originCulture, CultureObject currentCulture, List<CultureRating> culturesRating, bool isPause)
		{
			this.mbObject = mbObject;
			this.originCulture = originCulture;
			this.currentCulture = currentCulture;
			this.culturesRating = culturesRating;
			this.isPause = isPause;
		}
	}
}
