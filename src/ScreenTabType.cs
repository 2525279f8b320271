/*
 * Selects which list SettlementVM shows: the player clan's towns or its castles.
 */
namespace ChangingCulture
{
	public enum ScreenTabType
	{
		Towns,
		Castles
	}
}
