// Stand-in for the game's API (TaleWorlds.CampaignSystem): the campaign, its events, time, menus and
// world objects, and the game's part of running a campaign: starting it, passing days, saving and
// founding kingdoms.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using TaleWorlds.ScreenSystem;

namespace TaleWorlds.CampaignSystem
{
	public class Campaign
	{
		public static Campaign Current { get; private set; }
		public string UniqueGameId { get; private set; }
		public CampaignGameStarter GameStarter { get; private set; }

		/// <summary>
		/// Drops the previous campaign's listeners, menu options, inquiry and screen layers, starts
		/// every loaded sub-module with the new campaign, registers the behaviors they added and
		/// launches the session.
		/// </summary>
		public static Campaign Start(string uniqueGameId)
		{
			CampaignEvents.ClearListeners();
			InformationManager.HideInquiry();
			ScreenManager.TopScreen = new ScreenBase();
			Current = new Campaign { UniqueGameId = uniqueGameId, GameStarter = new CampaignGameStarter() };
			MBSubModuleBase.StartGame(new Game(Current), Current.GameStarter);
			foreach (CampaignBehaviorBase behavior in Current.GameStarter.Behaviors)
			{
				behavior.RegisterEvents();
			}
			CampaignEvents.OnSessionLaunchedEvent.Invoke(Current.GameStarter);
			return Current;
		}

		public void PassDays(int days)
		{
			for (int i = 0; i < days; i++)
			{
				int day = CampaignTime.NextDay();
				CampaignEvents.DailyTickEvent.Invoke();
				if (day % 7 == 0)
				{
					CampaignEvents.WeeklyTickEvent.Invoke();
				}
			}
		}

		public void Save()
		{
			CampaignEvents.OnBeforeSaveEvent.Invoke();
		}

		/// <summary>
		/// The clan founds a kingdom of its own culture, ruled by its leader.
		/// </summary>
		public Kingdom FoundKingdom(string id, Clan clan)
		{
			Kingdom kingdom = MBObjectManager.Instance.RegisterObject(new Kingdom(clan.Culture) { StringId = id, Name = new TextObject(id), Leader = clan.Leader });
			clan.Kingdom = kingdom;
			CampaignEvents.KingdomCreatedEvent.Invoke(kingdom);
			return kingdom;
		}

		/// <summary>
		/// The options of a menu that are shown: those whose condition holds.
		/// </summary>
		public List<GameMenuOption> GetMenuOptions(string menuId)
		{
			return this.GameStarter.MenuOptions.Where(x => x.MenuId == menuId && x.Condition(new MenuCallbackArgs())).ToList();
		}

		public void SelectMenuOption(string menuId, string optionId)
		{
			GameMenuOption option = this.GetMenuOptions(menuId).FirstOrDefault(x => x.OptionId == optionId);
			if (option == null)
			{
				throw new InvalidOperationException($"the {menuId} menu shows no option {optionId}");
			}
			option.Consequence(new MenuCallbackArgs());
		}
	}

	public class CampaignGameStarter : IGameStarter
	{
		public List<CampaignBehaviorBase> Behaviors { get; } = new List<CampaignBehaviorBase>();
		public List<GameMenuOption> MenuOptions { get; } = new List<GameMenuOption>();

		public void AddBehavior(CampaignBehaviorBase campaignBehavior)
		{
			this.Behaviors.Add(campaignBehavior);
		}

		/// <summary>
		/// isLeave is ignored in this stub, whereas the game keeps it on the GameMenuOption as its
		/// leave flag.
		/// </summary>
		public void AddGameMenuOption(string menuId, string optionId, string optionText, Func<MenuCallbackArgs, bool> condition, Action<MenuCallbackArgs> consequence, bool isLeave = false)
		{
			this.MenuOptions.Add(new GameMenuOption { MenuId = menuId, OptionId = optionId, Text = new TextObject(optionText), Condition = condition, Consequence = consequence });
		}
	}

	public interface IDataStore
	{
	}

	public abstract class CampaignBehaviorBase
	{
		public abstract void RegisterEvents();

		public abstract void SyncData(IDataStore dataStore);
	}

	public class CampaignEvent<T>
	{
		private readonly List<Action<T>> listeners = new List<Action<T>>();

		/// <summary>
		/// The owner is ignored in this stub, so listeners can only be dropped all at once by
		/// ClearListeners. The game's events keep the owner and can clear listeners per owner.
		/// </summary>
		public void AddNonSerializedListener(object owner, Action<T> action)
		{
			this.listeners.Add(action);
		}

		public void Invoke(T argument)
		{
			foreach (Action<T> listener in this.listeners.ToList())
			{
				listener(argument);
			}
		}

		internal void Clear()
		{
			this.listeners.Clear();
		}
	}

	public class CampaignEvent : CampaignEvent<object>
	{
		public void AddNonSerializedListener(object owner, Action action)
		{
			this.AddNonSerializedListener(owner, argument => action());
		}

		public void Invoke()
		{
			this.Invoke(null);
		}
	}

	public static class CampaignEvents
	{
		public static CampaignEvent<CampaignGameStarter> OnSessionLaunchedEvent { get; } = new CampaignEvent<CampaignGameStarter>();
		public static CampaignEvent OnBeforeSaveEvent { get; } = new CampaignEvent();
		public static CampaignEvent<Kingdom> KingdomCreatedEvent { get; } = new CampaignEvent<Kingdom>();
		public static CampaignEvent DailyTickEvent { get; } = new CampaignEvent();
		public static CampaignEvent WeeklyTickEvent { get; } = new CampaignEvent();

		internal static void ClearListeners()
		{
			OnSessionLaunchedEvent.Clear();
			OnBeforeSaveEvent.Clear();
			KingdomCreatedEvent.Clear();
			DailyTickEvent.Clear();
			WeeklyTickEvent.Clear();
		}
	}

	/// <summary>
	/// A campaign day. The game's clock only moves forward, across every campaign it runs.
	/// </summary>
	public struct CampaignTime
	{
		/// <summary>
		/// This stub counts whole days in an int. The game's CampaignTime counts ticks, so it can
		/// hold times within a day.
		/// </summary>
		private readonly int day;

		private CampaignTime(int day)
		{
			this.day = day;
		}

		public static CampaignTime Zero => new CampaignTime(0);
		public static CampaignTime Now { get; private set; }
		public float ElapsedDaysUntilNow => Now.day - this.day;

		public static bool operator ==(CampaignTime left, CampaignTime right) => left.day == right.day;
		public static bool operator !=(CampaignTime left, CampaignTime right) => left.day != right.day;
		public override bool Equals(object obj) => obj is CampaignTime time && time == this;
		public override int GetHashCode() => this.day;

		internal static int NextDay()
		{
			Now = new CampaignTime(Now.day + 1);
			return Now.day;
		}
	}

	public class CultureObject : MBObjectBase
	{
		public TextObject Name { get; set; }
		public bool IsMainCulture { get; set; } = true;
		public bool CanHaveSettlement { get; set; } = true;
		public CharacterObject BasicTroop { get; set; }
		public CharacterObject EliteBasicTroop { get; set; }

		public override string ToString() => this.Name.ToString();
	}

	public class CharacterObject : MBObjectBase
	{
		public static List<CharacterObject> All => MBObjectManager.Instance.GetObjectTypeList<CharacterObject>();
		public TextObject Name { get; set; }
		public CultureObject Culture { get; set; }
		public int Tier { get; set; }
		public bool IsHero { get; set; }
		public bool IsSoldier { get; set; } = true;
		public Occupation Occupation { get; set; } = Occupation.Soldier;
	}

	public class Hero : MBObjectBase
	{
		public static Hero MainHero { get; set; }
		public CultureObject Culture { get; set; }
		public CharacterObject[] VolunteerTypes { get; set; } = new CharacterObject[6];
		public bool IsAlive { get; set; } = true;
	}

	public class Clan : MBObjectBase
	{
		public static Clan PlayerClan { get; set; }
		public static List<Clan> All => MBObjectManager.Instance.GetObjectTypeList<Clan>();
		public TextObject Name { get; set; }
		public CultureObject Culture { get; set; }
		public Kingdom Kingdom { get; set; }
		public List<Hero> Lords { get; } = new List<Hero>();
		public Hero Leader => this.Lords.FirstOrDefault();
		public bool IsUnderMercenaryService { get; set; }
		public bool IsBanditFaction { get; set; }
		public bool IsMafia { get; set; }
		public bool IsMinorFaction { get; set; }
	}

	public class Kingdom : MBObjectBase
	{
		public Kingdom(CultureObject culture)
		{
			this.Culture = culture;
		}

		public static List<Kingdom> All => MBObjectManager.Instance.GetObjectTypeList<Kingdom>();
		public TextObject Name { get; set; }
		public CultureObject Culture { get; private set; }
		public Hero Leader { get; set; }
		public List<Clan> Clans => Clan.All.Where(x => x.Kingdom == this).ToList();
		public bool IsKingdomFaction { get; set; } = true;
	}
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
	public class MenuCallbackArgs
	{
		public GameMenuOption.LeaveType optionLeaveType;
	}

	public class GameMenuOption
	{
		public enum LeaveType
		{
			Trade
		}

		public string MenuId { get; set; }
		public string OptionId { get; set; }
		public TextObject Text { get; set; }
		public Func<MenuCallbackArgs, bool> Condition { get; set; }
		public Action<MenuCallbackArgs> Consequence { get; set; }
	}
}

namespace TaleWorlds.CampaignSystem.Settlements
{
	public class Settlement : MBObjectBase
	{
		private Clan ownerClan;

		public static List<Settlement> All => MBObjectManager.Instance.GetObjectTypeList<Settlement>();
		public TextObject Name { get; set; }
		public CultureObject Culture { get; set; }
		public bool IsTown { get; set; }
		public bool IsCastle { get; set; }
		public bool IsVillage => this.Bound != null;
		/// <summary>
		/// The town or castle a village is bound to; null for others.
		/// </summary>
		public Settlement Bound { get; private set; }
		public Clan OwnerClan { get => this.IsVillage ? this.Bound.OwnerClan : this.ownerClan; set => this.ownerClan = value; }
		public List<Hero> Notables { get; } = new List<Hero>();
		public List<Village> BoundVillages { get; } = new List<Village>();

		public void BindTo(Settlement townOrCastle)
		{
			this.Bound = townOrCastle;
			townOrCastle.BoundVillages.Add(new Village(this));
		}
	}

	public class Village
	{
		private readonly Settlement settlement;

		public Village(Settlement settlement)
		{
			this.settlement = settlement;
		}

		public TextObject Name => this.settlement.Name;
	}
}

namespace TaleWorlds.CampaignSystem.Party
{
	/// <summary>
	/// Holds the namespace that the module's view model imports; nothing in it is used.
	/// </summary>
	internal static class PartyNamespace
	{
	}
}
