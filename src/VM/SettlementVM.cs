/*
 * Drives a paged screen that lists the player clan's towns or castles five at a time. Each row
 * shows the settlement's name, its current culture, a target culture and a pause toggle. The
 * constructor filters Settlement.All, picks the list for the requested tab and fills the five row
 * slots for the requested page. Every button either opens a culture record through Behavior or
 * changes state and then rebuilds the whole layer through UIController, passing only the tab and
 * page number. The row properties have plain setters with no change notification, so the rebuild
 * is what refreshes the display.
 */
using ChangingCulture.CustomClass;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using TaleWorlds.ScreenSystem;

namespace ChangingCulture.VM
{
	internal class SettlementVM : ViewModel
	{
		/// <summary>
		/// Holds the page number as a string, and PrevPageEnable, NextPageEnable, PrevPage,
		/// NextPage and ReloadLayer all parse it with int.Parse, so it must hold an integer once
		/// the constructor has finished.
		/// </summary>
		public string CurrentPage { get; set; } = null;
		public bool PrevPageEnable { get => int.Parse(this.CurrentPage) > 1; }
		/// <summary>
		/// Compares against totalPage, which is set at the end of the constructor. With 12 towns
		/// totalPage is 3, so page 3 disables Next. With no settlements totalPage is 0, so both
		/// page buttons are off on page 1.
		/// </summary>
		public bool NextPageEnable { get => int.Parse(this.CurrentPage) < this.totalPage; }
		public String Settlement1 { get; set; }
		public String Settlement2 { get; set; }
		public String Settlement3 { get; set; }
		public String Settlement4 { get; set; }
		public String Settlement5 { get; set; }
		public String Settlement1CurrentCulture { get; set; } = "";
		public String Settlement2CurrentCulture { get; set; } = "";
		public String Settlement3CurrentCulture { get; set; } = "";
		public String Settlement4CurrentCulture { get; set; } = "";
		public String Settlement5CurrentCulture { get; set; } = "";
		public String Settlement1TowardCulture { get; set; } = "";
		public String Settlement2TowardCulture { get; set; } = "";
		public String Settlement3TowardCulture { get; set; } = "";
		public String Settlement4TowardCulture { get; set; } = "";
		public String Settlement5TowardCulture { get; set; } = "";
		public bool ViewKingdomCultureRatingButton { get => Clan.PlayerClan.Kingdom != null; }
		/// <summary>
		/// Slots left null on a short last page hide their culture-rating and pause buttons.
		/// </summary>
		public bool ViewCultureRatingButton1 { get => this.Settlement1 != null; }
		public bool ViewCultureRatingButton2 { get => this.Settlement2 != null; }
		public bool ViewCultureRatingButton3 { get => this.Settlement3 != null; }
		public bool ViewCultureRatingButton4 { get => this.Settlement4 != null; }
		public bool ViewCultureRatingButton5 { get => this.Settlement5 != null; }
		public String PauseResumeButton1String { get; set; } = "Pause";
		public String PauseResumeButton2String { get; set; } = "Pause";
		public String PauseResumeButton3String { get; set; } = "Pause";
		public String PauseResumeButton4String { get; set; } = "Pause";
		public String PauseResumeButton5String { get; set; } = "Pause";
		public bool PauseResumeButton1 { get => this.Settlement1 != null; }
		public bool PauseResumeButton2 { get => this.Settlement2 != null; }
		public bool PauseResumeButton3 { get => this.Settlement3 != null; }
		public bool PauseResumeButton4 { get => this.Settlement4 != null; }
		public bool PauseResumeButton5 { get => this.Settlement5 != null; }

		/// <summary>
		/// Both lists are captured once at construction, and selected points at one of them. Town,
		/// Castle and ReloadLayer compare selected by reference to tell which tab is shown.
		/// </summary>
		private List<Settlement> towns = null;
		private List<Settlement> castles = null;
		private List<Settlement> selected = null;
		private int totalPage = 1;
		public SettlementVM(ScreenTabType type, int currentPage)
		{
			this.towns = Settlement.All.Where(x => x.IsTown && x.OwnerClan == Clan.PlayerClan).ToList();
			this.castles = Settlement.All.Where(x => x.IsCastle && x.OwnerClan == Clan.PlayerClan).ToList();
			if (type == ScreenTabType.Towns)
				this.selected = this.towns;
			else
				this.selected = this.castles;
			// j is the row slot from 0 to 4 and i is the index into selected. Page p starts at
			// (p-1)*5, and once j passes 4 the loop ends by pushing i to Count. For example, with
			// 12 towns on page 3, i runs over 10 and 11, so slots 0 and 1 are filled and slots 2
			// to 4 stay null.
			int j = 0;
			for (int i = (currentPage - 1) * 5; i < this.selected.Count; i++)
			{
				this.SetSettlementProperty(j, i);
				j += 1;
				if (j > 4) i = this.selected.Count;
			}
			this.CurrentPage = currentPage.ToString();
			// Dividing by 5.0 makes the division floating point, so a partial page still counts:
			// 11 castles give ceil(2.2) = 3 pages.
			this.totalPage = (int)Math.Ceiling(this.selected.Count / 5.0);
		}

		public void Town()
		{
			// If the towns tab is already shown, nothing happens. Otherwise the page resets to 1
			// and ReloadLayer(true) flips the tab from castles to towns.
			if (this.selected == this.towns) return;
			this.CurrentPage = 1.ToString();
			this.ReloadLayer(true);
		}

		public void Castle()
		{
			// Mirrors Town: no change on the castles tab, otherwise reset to page 1 and flip from
			// towns to castles.
			if (this.selected == this.castles) return;
			this.CurrentPage = 1.ToString();
			this.ReloadLayer(true);
		}

		public void ReloadLayer(bool switchTab = false)
		{
			// When switchTab is true, the layer is rebuilt on the tab that is not currently shown.
			// Otherwise the same tab is rebuilt, as after paging or pausing.
			ScreenTabType type = switchTab ? (this.selected == this.towns ? ScreenTabType.Castles : ScreenTabType.Towns) : (this.selected == this.towns ? ScreenTabType.Towns : ScreenTabType.Castles);
			// Removes the current layer before creating the new one. Only the tab type and the
			// parsed page number carry over from this instance.
			UIController.DeleteVMLayer();
			UIController.CreateVMLayer(type, int.Parse(this.CurrentPage));
		}

		public void Close()
		{
			UIController.DeleteVMLayer();
		}

		public void ViewKingdomCultureRating()
		{
			// ViewKingdomCultureRatingButton hides this button when the player clan has no
			// kingdom.
			Behavior.ViewCultureRecord(Clan.PlayerClan.Kingdom);
		}

		public void ViewClanCultureRating()
		{
			Behavior.ViewCultureRecord(Clan.PlayerClan);
		}

		public void ViewSettlement1CultureRating()
		{
			// Finds the settlement by its displayed name. The first match in selected wins, and if
			// nothing matches, null is passed to Behavior.
			Settlement settlement = this.selected.FirstOrDefault(x => x.Name.ToString().Equals(this.Settlement1));
			Behavior.ViewCultureRecord(settlement);
		}

		public void ViewSettlement2CultureRating()
		{
			Settlement settlement = this.selected.FirstOrDefault(x => x.Name.ToString().Equals(this.Settlement2));
			Behavior.ViewCultureRecord(settlement);
		}

		public void ViewSettlement3CultureRating()
		{
			Settlement settlement = this.selected.FirstOrDefault(x => x.Name.ToString().Equals(this.Settlement3));
			Behavior.ViewCultureRecord(settlement);
		}

		public void ViewSettlement4CultureRating()
		{
			Settlement settlement = this.selected.FirstOrDefault(x => x.Name.ToString().Equals(this.Settlement4));
			Behavior.ViewCultureRecord(settlement);
		}

		public void ViewSettlement5CultureRating()
		{
			Settlement settlement = this.selected.FirstOrDefault(x => x.Name.ToString().Equals(this.Settlement5));
			Behavior.ViewCultureRecord(settlement);
		}

		public void PrevPage()
		{
			// No bounds check is done here; PrevPageEnable and NextPageEnable decide whether these
			// buttons can be pressed.
			this.CurrentPage = (int.Parse(this.CurrentPage) - 1).ToString();
			this.ReloadLayer();
		}

		public void NextPage()
		{
			this.CurrentPage = (int.Parse(this.CurrentPage) + 1).ToString();
			this.ReloadLayer();
		}

		public void SetSettlementStatus(Settlement settlement)
		{
			// Reads the old flag once. The settlement and each matched village are all set to its
			// negation, so the villages end up matching the settlement rather than each toggling
			// on its own.
			bool pause = Behavior.GetCultureRecord(settlement).isPause;
			Behavior.GetCultureRecord(settlement).isPause = !pause;
			foreach (Village village in settlement.BoundVillages)
			{
				// Looks for the village among the list Behavior returns for true, limited to
				// places of the settlement's culture. It matches on an equal name.
				Settlement villageSettlement = Behavior.GetSettlementList(true).Where(x => x.Culture == settlement.Culture).FirstOrDefault(x => x.Name == village.Name || x.Name.ToString().Equals(village.Name.ToString()));
				// Villages with no match, such as those with a culture other than the
				// settlement's, keep their flag.
				if (villageSettlement != null) Behavior.GetCultureRecord(villageSettlement).isPause = !pause;
			}
			// Rebuilds the layer on the same tab and page so the button label shows the new state.
			this.ReloadLayer();
		}

		public void PauseResumeSettlement1()
		{
			Settlement settlement = this.selected.FirstOrDefault(x => x.Name.ToString().Equals(this.Settlement1));
			this.SetSettlementStatus(settlement);
		}

		public void PauseResumeSettlement2()
		{
			Settlement settlement = this.selected.FirstOrDefault(x => x.Name.ToString().Equals(this.Settlement2));
			this.SetSettlementStatus(settlement);
		}

		public void PauseResumeSettlement3()
		{
			Settlement settlement = this.selected.FirstOrDefault(x => x.Name.ToString().Equals(this.Settlement3));
			this.SetSettlementStatus(settlement);
		}

		public void PauseResumeSettlement4()
		{
			Settlement settlement = this.selected.FirstOrDefault(x => x.Name.ToString().Equals(this.Settlement4));
			this.SetSettlementStatus(settlement);
		}

		public void PauseResumeSettlement5()
		{
			Settlement settlement = this.selected.FirstOrDefault(x => x.Name.ToString().Equals(this.Settlement5));
			this.SetSettlementStatus(settlement);
		}

		/// <summary>
		/// position is the row slot and index is the entry in selected. A position outside 0 to 4
		/// matches no case and sets nothing.
		/// </summary>
		internal void SetSettlementProperty(int position, int index)
		{
			String current = "Current: ";
			String toward = "Toward: ";
			switch (position)
			{
				case 0:
					this.Settlement1 = this.selected[index].Name.ToString();
					this.Settlement1CurrentCulture = current + this.selected[index].Culture.Name.ToString();
					// The target culture comes from the player clan's rating list through
					// GetMaxCultureByRating, not from this settlement's record, so every row shows
					// the same target.
					this.Settlement1TowardCulture = toward + Behavior.GetMaxCultureByRating(Behavior.GetCultureRecord(Clan.PlayerClan).culturesRating).Name.ToString();
					// The button label reflects this settlement's own record, unlike the target
					// culture.
					this.PauseResumeButton1String = this.SetPauseResumeButtonText(Behavior.GetCultureRecord(selected[index]).isPause);
					break;
				case 1:
					this.Settlement2 = this.selected[index].Name.ToString();
					this.Settlement2CurrentCulture = current + this.selected[index].Culture.Name.ToString();
					this.Settlement2TowardCulture = toward + Behavior.GetMaxCultureByRating(Behavior.GetCultureRecord(Clan.PlayerClan).culturesRating).Name.ToString();
					this.PauseResumeButton2String = this.SetPauseResumeButtonText(Behavior.GetCultureRecord(selected[index]).isPause);
					break;
				case 2:
					this.Settlement3 = this.selected[index].Name.ToString();
					this.Settlement3CurrentCulture = current + this.selected[index].Culture.Name.ToString();
					this.Settlement3TowardCulture = toward + Behavior.GetMaxCultureByRating(Behavior.GetCultureRecord(Clan.PlayerClan).culturesRating).Name.ToString();
					this.PauseResumeButton3String = this.SetPauseResumeButtonText(Behavior.GetCultureRecord(selected[index]).isPause);
					break;
				case 3:
					this.Settlement4 = this.selected[index].Name.ToString();
					this.Settlement4CurrentCulture = current + this.selected[index].Culture.Name.ToString();
					this.Settlement4TowardCulture = toward + Behavior.GetMaxCultureByRating(Behavior.GetCultureRecord(Clan.PlayerClan).culturesRating).Name.ToString();
					this.PauseResumeButton4String = this.SetPauseResumeButtonText(Behavior.GetCultureRecord(selected[index]).isPause);
					break;
				case 4:
					this.Settlement5 = this.selected[index].Name.ToString();
					this.Settlement5CurrentCulture = current + this.selected[index].Culture.Name.ToString();
					this.Settlement5TowardCulture = toward + Behavior.GetMaxCultureByRating(Behavior.GetCultureRecord(Clan.PlayerClan).culturesRating).Name.ToString();
					this.PauseResumeButton5String = this.SetPauseResumeButtonText(Behavior.GetCultureRecord(selected[index]).isPause);
					break;
			}
		}

		internal String SetPauseResumeButtonText(bool isPause)
		{
			// A paused record offers "Resume" and a running one offers "Pause", which matches the
			// property defaults.
			return isPause ? "Resume" : "Pause";
		}
	}
}
