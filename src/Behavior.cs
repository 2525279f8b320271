/*
 * Tracks a 0 to 100 rating per main culture for each kingdom, clan and settlement, and moves each
 * object's culture toward a target over time. On session launch CultureSetUp clears the static
 * state, rebuilds the culture list, restores saved cultures and ratings through xmlManager, and
 * adds menu options to the town keep and castle menus. On each daily or weekly tick, ratings move
 * by SubModule.Config.AffectPoint toward a target culture: the kingdom's culture for a clan, the
 * owner clan's for a settlement, and the culture share of living lords for a kingdom. An object
 * switches culture when its top-rated culture is a main culture other than its own. Records live
 * in one static list and are created lazily by GetCultureRecord, so most lookups also register the
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using ChangingCulture.CustomClass;
using ChangingCulture.VM;

namespace ChangingCulture
{
    class Behavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Created again on every session launch in CultureSetUp, then used to restore saved
        /// cultures there and to write them in SaveChangeToXml.
        /// </summary>
        internal static XmlManager xmlManager;
        internal static GauntletLayer gauntletLayer;
        internal static GauntletMovie gauntletMovie;
        internal static SettlementVM settlementVM;
        /// <summary>
        /// One record per tracked object, matched by == on mbObject. The list is static, so it
        /// outlives a campaign and has to be cleared when the next one launches.
        /// </summary>
        static List<CultureRecord> records = new List<CultureRecord>();
        /// <summary>
        /// Static readonly, so these config values are read once, when the class is first used;
        /// later changes to SubModule.Config reach only the code that reads SubModule.Config
        /// directly.
        /// </summary>
        private static readonly bool enableChangeClanCulture = SubModule.Config.EnableChangeClanCulture;
        private static readonly bool enableChangeSettlementCulture = SubModule.Config.EnableChangeSettlementCulture;
        private static readonly bool enableChangeKingdomCulture = SubModule.Config.EnableChangeKingdomCulture;
        /// <summary>
        /// Per-culture troop id lists that GetVolunteer uses to pick volunteers; a culture with no
        /// entry falls back to matching its own id inside troop ids.
        /// </summary>
        private static readonly CultureVolunteers[] cultureVolunteerId = SubModule.Config.CultureVolunteerId;
        private static readonly bool playerFactionOnly = SubModule.Config.PlayerFactionOnly;
        /// <summary>
        /// CampaignTime.Zero means no refusal is pending. SetAskTime stamps the time of a refusal,
        /// and IsAskTimeIntervalEnd clears it once the interval has passed.
        /// </summary>
        private static CampaignTime askedTime = CampaignTime.Zero;
        /// <summary>
        /// Main cultures captured at session launch. New rating lists and the manual-change menus
        /// use this list, while other checks call GetCurrentCultureList again.
        /// </summary>
        private static List<CultureObject> currentCulturelist = new List<CultureObject>();
        /// <summary>
        /// Shared by every volunteer roll in GetVolunteer.
        /// </summary>
        private static Random random = new Random();

        /// <summary>
        /// The listeners are non-serialized, so they are added again on every load. The daily or
        /// weekly choice is read from config only at this point.
        /// </summary>
        public override void RegisterEvents()
        {
            // Any failure while registering is rethrown with a ChangingCulture prefix and the
            // inner exception's message added.
            try
            {
                CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, CultureSetUp);
                CampaignEvents.OnBeforeSaveEvent.AddNonSerializedListener(this, SaveChangeToXml);
                CampaignEvents.KingdomCreatedEvent.AddNonSerializedListener(this, KingdomCreated);
                // Both ticks run the same handler, and AffectPoint is applied once per call, so
                // daily mode moves ratings seven times as often as weekly mode.
                if (SubModule.Config.DailyChangeMode) CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, ChangingCultureEvent);
                else CampaignEvents.WeeklyTickEvent.AddNonSerializedListener(this, ChangingCultureEvent);
            }
            catch (XmlWritingException ex)
            {
                throw new Exception("ChangingCulture XmlWritingException Error: " + ex.Message + "\n" + ex.InnerException.Message);
            }
            catch (Exception ex)
            {
                throw new Exception("ChangingCulture Error: " + ex.Message + "\n" + ex.InnerException.Message);
            }
        }

        /// <summary>
        /// Resets state, restores saved cultures, then registers three options each on the town
        /// keep and castle menus.
        /// </summary>
        private void CultureSetUp(CampaignGameStarter campaignGameStarter)
        {
            xmlManager = new XmlManager();
            // Records and the ask timer are static, so a campaign loaded after another starts
            // without the earlier one's.
            records.Clear();
            askedTime = CampaignTime.Zero;
            // Must run before any record is created, because SetCultureRatingList builds default
            // rating lists from this list.
            currentCulturelist = GetCurrentCultureList();
            // With no saved file, nothing is restored here; each object gets a record on first
            // lookup, with its current culture at 100 and every other culture at 0.
            if (System.IO.File.Exists(xmlManager.GetFilePath())) LoadCultureFromXml();
            campaignGameStarter.AddGameMenuOption(
                "town_keep",
                "force_change_player_kingdom_culture_menu_option",
                "{=force_change_player_kingdom_culture_menu_option}Change Player Kingdom Culture",
                args =>
                {
                    args.optionLeaveType = GameMenuOption.LeaveType.Trade;
                    // Offered only to the player when leading a kingdom. The clan option below is
                    // offered only otherwise, so the two never show together.
                    return SubModule.Config.EnableManuallyChangePlayerKingdomCulture && Clan.PlayerClan.Kingdom != null && Clan.PlayerClan.Kingdom.Leader == Hero.MainHero;
                },
                args =>
                {
                    ChangePlayerKingdomCulture();
                });
            campaignGameStarter.AddGameMenuOption(
                "town_keep",
                "force_change_player_clan_culture_menu_option",
                "{=force_change_player_clan_culture_menu_option}Change Player Clan Culture",
                args =>
                {
                    args.optionLeaveType = GameMenuOption.LeaveType.Trade;
                    return SubModule.Config.EnableManuallyChangePlayerClanCulture && (Clan.PlayerClan.Kingdom == null || (Clan.PlayerClan.Kingdom != null && Clan.PlayerClan.Kingdom.Leader != Hero.MainHero));
                },
                args =>
                {
                    ChangePlayerClanCulture();
                });
            campaignGameStarter.AddGameMenuOption(
                "town_keep",
                "view_culture_rating_menu_option",
                "{=view_culture_rating_menu_option}View Culture Report",
                args =>
                {
                    args.optionLeaveType = GameMenuOption.LeaveType.Trade;
                    return true;
                },
                args =>
                {
                    // Opens the culture report screen on its Towns tab.
                    UIController.CreateVMLayer(ScreenTabType.Towns);
                });
            campaignGameStarter.AddGameMenuOption(
                "castle",
                "force_change_player_kingdom_culture_menu_option",
                "{=force_change_player_kingdom_culture_menu_option}Change Player Kingdom Culture",
                args =>
                {
                    args.optionLeaveType = GameMenuOption.LeaveType.Trade;
                    return SubModule.Config.EnableManuallyChangePlayerKingdomCulture && Clan.PlayerClan.Kingdom != null && Clan.PlayerClan.Kingdom.Leader == Hero.MainHero;
                },
                args =>
                {
                    ChangePlayerKingdomCulture();
                },
                false);
            campaignGameStarter.AddGameMenuOption(
                "castle",
                "force_change_player_clan_culture_menu_option",
                "{=force_change_player_clan_culture_menu_option}Change Player Clan Culture",
                args =>
                {
                    args.optionLeaveType = GameMenuOption.LeaveType.Trade;
                    return SubModule.Config.EnableManuallyChangePlayerClanCulture && (Clan.PlayerClan.Kingdom == null || (Clan.PlayerClan.Kingdom != null && Clan.PlayerClan.Kingdom.Leader != Hero.MainHero));
                },
                args =>
                {
                    ChangePlayerClanCulture();
                });
            campaignGameStarter.AddGameMenuOption(
                "castle",
                "view_culture_rating_menu_option",
                "{=view_culture_rating_menu_option}View Culture Report",
                args =>
                {
                    args.optionLeaveType = GameMenuOption.LeaveType.Trade;
                    return true;
                },
                args =>
                {
                    UIController.CreateVMLayer(ScreenTabType.Towns);
                });
        }

        /// <summary>
        /// Each enabled kind is restored independently. An object whose saved culture id does not
        /// resolve gets no record here and gets a default record on first lookup later. SetCulture
        /// also posts a change message for each restored culture that differs.
        /// </summary>
        private void LoadCultureFromXml()
        {
            if (enableChangeKingdomCulture)
            {
                foreach (Kingdom kingdom in GetKingdomList())
                {
                    // A null culture object (an id the object manager cannot resolve) skips this
                    // kingdom.
                    CultureObject cultureObject = GetCultureObject(xmlManager.GetKingdomCultureStringId(kingdom));
                    if (cultureObject != null)
                    {
                        if (cultureObject != kingdom.Culture) SetCulture(kingdom, cultureObject);
                        CreateRecord(kingdom, xmlManager.GetCultureRating(kingdom));
                    }
                }
            }
            if (enableChangeClanCulture)
            {
                foreach (var clan in GetClanList())
                {
                    CultureObject cultureObject = GetCultureObject(xmlManager.GetClanCultureStringId(clan));
                    if (cultureObject != null)
                    {
                        if (cultureObject != clan.Culture) SetCulture(clan, cultureObject);
                        CreateRecord(clan, xmlManager.GetCultureRating(clan));
                    }
                }
            }
            if (enableChangeSettlementCulture)
            {
                foreach (var settlement in GetSettlementList())
                {
                    CultureObject cultureObject = GetCultureObject(xmlManager.GetSettlementCultureStringId(settlement));
                    if (cultureObject != null)
                    {
                        bool isCultureChanged = cultureObject != settlement.Culture;
                        if (isCultureChanged) SetCulture(settlement, cultureObject);
                        // The pause flag is restored only for settlements; a paused settlement
                        // keeps its ratings unchanged on ticks.
                        CreateRecord(settlement, xmlManager.GetCultureRating(settlement), xmlManager.GetIsPause(settlement));
                        // Notables are moved to the settlement's top-rated saved culture, and
                        // their volunteers are rerolled to match. This reads the record made above.
                        if (isCultureChanged) ChangeNobleCulture(settlement);
                    }
                }
            }
        }

        /// <summary>
        /// Runs before every save so the file matches the in-memory records.
        /// </summary>
        private void SaveChangeToXml()
        {
            xmlManager.ChangeCultureRecordXml();
        }

        /// <summary>
        /// Kingdoms go first, then clans, then settlements. In one tick, clans can follow a kingdom
        /// culture that has just changed, and settlements can follow an owner clan culture that has
        /// just changed.
        /// </summary>
        private void ChangingCultureEvent()
        {
            if (enableChangeKingdomCulture) ChangingKingdomCulture();
            if (enableChangeClanCulture) ChangingClanCulture();
            if (enableChangeSettlementCulture) ChangingSettlementCulture();
        }

        private void KingdomCreated(Kingdom kingdom)
        {
            // GetCultureRecord itself creates and stores a record when none exists, so this lookup
            // is what registers the new kingdom.
            if (GetCultureRecord(kingdom) == null) CreateRecord(kingdom);
        }

        /// <summary>
        /// Shows a one-choice list of the other main cultures and applies the pick at once.
        /// </summary>
        private void ChangePlayerClanCulture()
        {
            TextObject selectCultureText = new TextObject("Select");
            TextObject currentClanCulture = new TextObject($"Current: {Clan.PlayerClan.Culture?.Name}");
            TextObject confirmText = new TextObject("Confirm");
            TextObject cancelText = new TextObject("Cancel");
            MBInformationManager.ShowMultiSelectionInquiry(
                new MultiSelectionInquiryData(
                    selectCultureText.ToString(),
                    currentClanCulture.ToString(),
                    GetCultureOption(), true, 1, confirmText.ToString(), cancelText.ToString(),
                    selected =>
                    {
                        // The picked culture is set to 100 and every other culture to 0. The
                        // top-rated culture then matches the new culture, so the next tick does
                        // not switch it back.
                        foreach (CultureRating cultureRating in
                            GetCultureRecord(Clan.PlayerClan).culturesRating)
                        {
                            if (cultureRating.culture == (CultureObject) selected[0].Identifier) cultureRating.rating = 100f;
                            else cultureRating.rating = 0f;
                        }

                        SetCulture(Clan.PlayerClan, (CultureObject) selected[0].Identifier);
                    },
                    noItems => { InformationManager.HideInquiry(); }));
        }

        /// <summary>
        /// Each option carries the CultureObject as its identifier and shows its StringId; the
        /// clan's current culture is left out.
        /// </summary>
        private List<InquiryElement> GetCultureOption()
        {
            List<InquiryElement> list = new List<InquiryElement>();
            foreach (var culture in currentCulturelist.Where(x => x != Clan.PlayerClan.Culture))
            {
                list.Add(new InquiryElement(culture, culture.StringId, null));
            }

            return list;
        }

        private void ChangePlayerKingdomCulture()
        {
            TextObject selectCultureText = new TextObject("Select");
            // The menu condition only offers this option to a kingdom leader, so Kingdom is
            // non-null here.
            TextObject currentKingdomCulture = new TextObject($"Current: {Clan.PlayerClan.Kingdom.Culture?.Name}");
            TextObject confirmText = new TextObject("Confirm");
            TextObject cancelText = new TextObject("Cancel");
            MBInformationManager.ShowMultiSelectionInquiry(
                new MultiSelectionInquiryData(
                    selectCultureText.ToString(),
                    currentKingdomCulture.ToString(),
                    GetKingdomCultureOption(), true, 1, confirmText.ToString(), cancelText.ToString(),
                    selected =>
                    {
                        // Same as the clan case: the pick becomes the single 100 rating before the
                        // kingdom's culture is set.
                        foreach (CultureRating cultureRating in
                            GetCultureRecord(Clan.PlayerClan.Kingdom).culturesRating)
                        {
                            if (cultureRating.culture == (CultureObject) selected[0].Identifier) cultureRating.rating = 100f;
                            else cultureRating.rating = 0f;
                        }

                        SetCulture(Clan.PlayerClan.Kingdom, (CultureObject) selected[0].Identifier);
                    },
                    noItems => { InformationManager.HideInquiry(); }));
        }

        private List<InquiryElement> GetKingdomCultureOption()
        {
            List<InquiryElement> list = new List<InquiryElement>();
            foreach (CultureObject culture in currentCulturelist.Where(x => x != Clan.PlayerClan.Kingdom.Culture))
            {
                list.Add(new InquiryElement(culture, culture.StringId, null));
            }

            return list;
        }

        /// <summary>
        /// With PlayerFactionOnly, only a kingdom the player leads has its ratings moved, but every
        /// kingdom is still checked for a switch.
        /// </summary>
        private void ChangingKingdomCulture()
        {
            foreach (Kingdom kingdom in GetKingdomList())
            {
                if ((playerFactionOnly && kingdom.Leader == Hero.MainHero) || (!playerFactionOnly)) UpdateKingdomRatingByCultureProportion(kingdom);
                if (IsCultureNeedChange(kingdom))
                {
                    ChangeCulture(kingdom);
                }
            }
        }

        private void ChangingClanCulture()
        {
            // Skips clans that already have their kingdom's culture and whose top rating is 100;
            // the rest may still be drifting. GetClanList only returns clans with a kingdom, so
            // x.Kingdom is set.
            List<Clan> clans = GetClanList().Where(x => x.Culture != x.Kingdom.Culture || GetMaxCultureRating(GetCultureRecord(x)?.culturesRating ?? new List<CultureRating>()) < 100f).ToList();
            foreach (var clan in clans)
            {
                // With PlayerFactionOnly, only the player clan, or a clan in a kingdom the player
                // leads, drifts toward its kingdom's culture.
                if ((playerFactionOnly && (clan == Clan.PlayerClan || clan.Kingdom.Leader == Hero.MainHero)) || (!playerFactionOnly)) UpdateCultureRatingRecord(clan);
                if (IsCultureNeedChange(clan))
                {
                    // The player clan is asked instead of being switched, and only when config
                    // allows it and the ask interval has ended.
                    if (clan == Clan.PlayerClan)
                    {
                        // IsAskTimeIntervalEnd is not evaluated when the config flag is off, so
                        // the ask timer is left as is in that case.
                        if (SubModule.Config.EnablePlayerClanChangeCulture && IsAskTimeIntervalEnd())
                        {
                            AskChangeCulture(clan.Culture, clan.Kingdom.Culture);
                        }
                    }
                    else
                    {
                        ChangeCulture(clan);
                    }
                }
            }
        }

        private void ChangingSettlementCulture()
        {
            // Skips settlements whose culture matches the owner clan's and whose top rating is
            // 100.
            List<Settlement> settlements = GetSettlementList().Where(x => x.Culture != x.OwnerClan.Culture || GetMaxCultureRating(GetCultureRecord(x)?.culturesRating ?? new List<CultureRating>()) < 100f).ToList();
            foreach (var settlement in settlements)
            {
                if ((playerFactionOnly && settlement.OwnerClan == Clan.PlayerClan) || (playerFactionOnly && settlement.OwnerClan?.Kingdom?.Leader == Hero.MainHero) || (!playerFactionOnly))
                {
                    // A paused settlement keeps its ratings, but it can still switch below if its
                    // stored top rating differs from its culture.
                    if (!GetCultureRecord(settlement).isPause) UpdateCultureRatingRecord(settlement);
                }
                if (IsCultureNeedChange(settlement))
                {
                    ChangeCulture(settlement);
                    // Notables follow the settlement's new culture, and their volunteers are
                    // rerolled.
                    ChangeNobleCulture(settlement);
                }
            }
        }

        /// <summary>
        /// Yes switches the player clan to its top-rated culture through ChangeCulture. No starts
        /// the waiting interval.
        /// </summary>
        private void AskChangeCulture(CultureObject currentCulture, CultureObject kingdomCulture)
        {
            TextObject title = new TextObject("Culture Change");
            TextObject description = new TextObject("{current} -> {new}");
            description.SetTextVariable("current", currentCulture.Name);
            description.SetTextVariable("new", kingdomCulture.Name);
            TextObject affirmativeText = new TextObject("Yes");
            TextObject negativeText = new TextObject("No");
            InformationManager.ShowInquiry(new InquiryData(
                titleText: title.ToString(),
                text: description.ToString(),
                isAffirmativeOptionShown: true,
                isNegativeOptionShown: true,
                affirmativeText: affirmativeText.ToString(),
                negativeText: negativeText.ToString(),
                affirmativeAction: () =>
                {
                    ChangeCulture(Clan.PlayerClan);
                },
                negativeAction: () =>
                {
                    SetAskTime();
                }), true, false);
        }

        /// <summary>
        /// For example, with an interval of 7, a refusal on day 100 stores 100. On day 105, 5 days
        /// have passed and the check is false; on day 107 it is true, and the timer goes back to
        /// Zero. Measured from Zero, the elapsed days span the whole campaign clock, so a first ask
        /// is not held back by this check.
        /// </summary>
        private bool IsAskTimeIntervalEnd()
        {
            if (askedTime.ElapsedDaysUntilNow >= SubModule.Config.PlayerClanAskChangingInterval)
            {
                askedTime = CampaignTime.Zero;
                return true;
            }
            else return false;
        }

        private void SetAskTime()
        {
            // Only the first refusal is stamped; the timer is not pushed later until the interval
            // ends and clears it.
            if (askedTime == CampaignTime.Zero)
            {
                askedTime = CampaignTime.Now;
            }
        }

        /// <summary>
        /// Asks for a switch only when the top-rated culture differs from the current one and is a
        /// main culture. If all ratings are 0, the top culture is null, which the list does not
        /// contain, so no switch happens.
        /// </summary>
        private bool IsCultureNeedChange(MBObjectBase mbObject)
        {
            CultureRecord cultureRecord = GetCultureRecord(mbObject);
            if (cultureRecord != null)
            {
                CultureObject currentCulture = GetCurrentCulture(mbObject);
                CultureObject maxCulture = GetMaxCultureByRating(cultureRecord.culturesRating);
                if (currentCulture != maxCulture && GetCurrentCultureList().Contains(maxCulture)) return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the top-rated culture; SetCulture ignores a null culture, such as one from an
        /// all-zero rating list.
        /// </summary>
        private static void ChangeCulture(MBObjectBase mbObject)
        {
            CultureRecord cultureRecord = GetCultureRecord(mbObject);
            if (cultureRecord != null)
            {
                CultureObject maxCulture = GetMaxCultureByRating(cultureRecord.culturesRating);
                SetCulture(mbObject, maxCulture);
            }
        }

        /// <summary>
        /// Callers pass only settlements; the cast requires one. Each notable gets the top-rated
        /// culture and a new volunteer roll for it.
        /// </summary>
        private static void ChangeNobleCulture(MBObjectBase mbObject)
        {
            CultureRecord cultureRecord = GetCultureRecord(mbObject);
            if (cultureRecord != null)
            {
                CultureObject maxCulture = GetMaxCultureByRating(cultureRecord.culturesRating);
                Settlement settlement = (Settlement)mbObject;
                foreach (Hero notable in settlement.Notables)
                {
                    SetCulture(notable, maxCulture);
                    
                    SetVolunteerType(notable, maxCulture);
                }
            }
        }

        /// <summary>
        /// Dispatches on the exact runtime type name. The kingdom's culture is set through
        /// Util.GetInstanceProperty, while the other types are assigned directly. For any other
        /// type, the first main culture is used as the previous culture in the change message.
        /// </summary>
        private static void SetCulture(MBObjectBase mbObjectBase, CultureObject newCulture)
        {
            if (newCulture == null) return;
            CultureObject currentCulture;
            switch (mbObjectBase.GetType().Name)
            {
                case "Settlement":
                    currentCulture = ((Settlement)mbObjectBase).Culture;
                    ((Settlement)mbObjectBase).Culture = newCulture;
                    break;
                case "Clan":
                    currentCulture = ((Clan)mbObjectBase).Culture;
                    ((Clan)mbObjectBase).Culture = newCulture;
                    break;
                case "Kingdom":
                    currentCulture = ((Kingdom)mbObjectBase).Culture;
                    Util.GetInstanceProperty((Kingdom)mbObjectBase, "Culture").SetValue(mbObjectBase, newCulture);
                    break;
                case "Hero":
                    currentCulture = ((Hero)mbObjectBase).Culture;
                    ((Hero)mbObjectBase).Culture = newCulture;
                    break;
                default:
                    currentCulture = GetCurrentCultureList().First();
                    break;
            }
            DisplayCultureChangeMessage(mbObjectBase, currentCulture, newCulture);
        }

        private static void SetVolunteerType(Hero notable, CultureObject culture)
        {
            // A null culture falls back to the notable's own culture.
            notable.VolunteerTypes = GetVolunteer(culture == null ? notable.Culture : culture);
        }

        /// <summary>
        /// With no configured list, a unit matches when its id holds the culture id with an
        /// underscore before or after it; for culture "abc", both "abc_recruit" and "x_abc" match.
        /// With a list, any configured troop id matched the same way counts.
        /// </summary>
        private static bool isVolunteer(CultureObject culture, CultureVolunteers volunteers, CharacterObject unit)
        {
            if (volunteers == null) return unit.StringId.Contains("_" + culture.StringId) || unit.StringId.Contains(culture.StringId + "_");

            foreach (var troopId in volunteers.troopIds)
            {
                if (unit.StringId.Contains(troopId + "_") || unit.StringId.Contains("_" + troopId)) return true;
            }

            return false;
        }

        /// <summary>
        /// Builds six volunteer slots from the culture's soldiers below tier 5, leaving out militia
        /// ids and guard names. Soldiers whose ids contain "noble" form the elite pool, and the
        /// rest form the regular pool.
        /// </summary>
        private static CharacterObject[] GetVolunteer(CultureObject culture)
        {
            var volunteers = cultureVolunteerId.FirstOrDefault(x => x.cultureId.Equals(culture.StringId));

            var cultureSoldiers = CharacterObject.All.Where(x => x.Culture == culture && !x.IsHero && x.IsSoldier && x.Occupation == Occupation.Soldier).ToList();

            var matchedSoldiers = cultureSoldiers.Where(x => x.Tier < 5 && x.StringId.Length > 0 && !x.StringId.Contains("militia") && !x.Name.Contains("}Guard") && isVolunteer(culture, volunteers, x)).ToList();

            var soldiers = matchedSoldiers.Where(x => !x.StringId.Contains("noble")).ToList();
            var nobles = matchedSoldiers.Where(x => x.StringId.Contains("noble")).ToList();

            CharacterObject[] outputCharacterObjects = new CharacterObject[6];

            CharacterObject[] basicAndEliteTroops = { culture.BasicTroop, culture.EliteBasicTroop };

            for (int i = 0; i < 6; i++)
            {
                // randomChance from 0 to 99 leaves a slot empty for 41 of 100 values (0 to 40), so
                // about 59% of slots get a unit.
                int randomChance = random.Next(0, 100);
                int classChance = random.Next(0, 100);

                // classChance >= 100 - EliteTroopProb picks the elite pool. With EliteTroopProb
                // 10, values 90 to 99 qualify, which is 10 in 100.
                List<CharacterObject> classSoldiers = classChance >= 100 - SubModule.Config.EliteTroopProb ? nobles : soldiers;
                if (randomChance <= 40)
                {
                    outputCharacterObjects[i] = null;

                }
                else
                {
                    // An empty pool falls back to either the culture's BasicTroop or its
                    // EliteBasicTroop, each with even odds.
                    outputCharacterObjects[i] = classSoldiers.Count == 0 ? basicAndEliteTroops[random.Next(2)] : classSoldiers[random.Next(classSoldiers.Count)];
                    
                }


            }

            return outputCharacterObjects;
        }

        /// <summary>
        /// Never returns null. A miss creates and stores a default record, so a lookup here is also
        /// a registration.
        /// </summary>
        internal static CultureRecord GetCultureRecord(MBObjectBase mbObject)
        {
            return records.FirstOrDefault(x => x.mbObject == mbObject) ?? CreateRecord(mbObject);
        }

        /// <summary>
        /// Does not check for an existing record, so callers look up first or clear the list before
        /// loading. The current culture is passed for both culture arguments, and omitted ratings
        /// get the default 100/0 list.
        /// </summary>
        internal static CultureRecord CreateRecord(MBObjectBase mbObject, List<CultureRating> ratings = null, bool isPause = false)
        {
            CultureObject currentCulture = GetCurrentCulture(mbObject);
            ratings = ratings ?? SetCultureRatingList(mbObject);
            CultureRecord record = new CultureRecord(mbObject, currentCulture, currentCulture, ratings, isPause);
            records.Add(record);
            return record;
        }

        /// <summary>
        /// The target is the owner clan's culture for a settlement and the kingdom's culture for a
        /// clan. For any other type, the target is null, so every rating falls. For example, with
        /// AffectPoint 5 and ratings A 100, B 0 with target B, ten ticks give a 50/50 tie, which A
        /// keeps as the earlier entry. The eleventh tick gives A 45, B 55, and B becomes the top.
        /// </summary>
        private static void UpdateCultureRatingRecord(MBObjectBase mbObject)
        {
            CultureRecord cultureRecord = GetCultureRecord(mbObject);
            if (cultureRecord != null)
            {
                CultureObject culture;
                switch (mbObject.GetType().Name)
                {
                    case "Settlement":
                        culture = GetOwnerClanCulture((Settlement)mbObject);
                        break;
                    case "Clan":
                        culture = GetKingdomCulture((Clan)mbObject);
                        break;
                    default:
                        culture = null;
                        break;
                }
                foreach (CultureRating cultureRating in cultureRecord.culturesRating)
                {
                    SetCultureRatingValue(cultureRating, cultureRating.culture == culture);
                }
            }
        }

        private static void SetCultureRatingValue(CultureRating rating, bool isAdd)
        {
            if (rating == null) return;
            float affectPoint = SubModule.Config.AffectPoint;
            // Adds or subtracts AffectPoint, clamped to the range 0 to 100.
            float ratingValue = (isAdd) ? ((rating.rating + affectPoint) > 100 ? 100 : (rating.rating + affectPoint)) : ((rating.rating - affectPoint) < 0 ? 0 : (rating.rating - affectPoint));
            rating.rating = ratingValue;
        }

        /// <summary>
        /// The object's current culture starts at 100 and all others at 0. A culture outside the
        /// list, or a null culture from a Hero, gives an all-zero list.
        /// </summary>
        private static List<CultureRating> SetCultureRatingList(MBObjectBase mbObject)
        {
            List<CultureRating> ratings = new List<CultureRating>();
            CultureObject currentCulture = GetCurrentCulture(mbObject);
            foreach (CultureObject culture in currentCulturelist)
            {
                if (currentCulture == culture) ratings.Add(new CultureRating(culture, 100));
                else ratings.Add(new CultureRating(culture, 0));
            }
            return ratings;
        }

        internal static float GetMaxCultureRating(List<CultureRating> culturesRating)
        {
            // Starting at 0 means an empty list yields 0.
            float value = 0;
            foreach (CultureRating rating in culturesRating)
            {
                if (value < rating.rating) value = rating.rating;
            }
            return value;
        }

        internal static CultureObject GetMaxCultureByRating(List<CultureRating> culturesRating)
        {
            float maxRating = 0;
            CultureObject culture = null;
            foreach (CultureRating rating in culturesRating)
            {
                // Strictly greater: ties keep the earlier entry, and an empty or all-zero list
                // returns null.
                if (maxRating < rating.rating)
                {
                    maxRating = rating.rating;
                    culture = rating.culture;
                }
            }
            return culture;
        }

        /// <summary>
        /// Each rating moves one step toward the kingdom's lord share for that culture. overCount
        /// counts ratings below their share and belowCount counts ratings above it. When these
        /// differ and both are non-zero, the top-rated entry takes extra steps equal to the
        /// difference.
        /// </summary>
        private static void UpdateKingdomRatingByCultureProportion(Kingdom kingdom)
        {
            List<CultureRating> kingdomCultureProportion = GetKingdomCultureProportion(kingdom);
            CultureRecord cultureRecord = GetCultureRecord(kingdom);
            if (cultureRecord != null)
            {
                int overCount = 0;
                int belowCount = 0;
                foreach (var rating in cultureRecord.culturesRating)
                {
                    float kingdomProportion = kingdomCultureProportion.FirstOrDefault(x => x.culture == rating.culture).rating;
                    if (rating.rating < kingdomProportion) overCount++;
                    if (rating.rating > kingdomProportion) belowCount++;
                    // A rating below the kingdom's share of its culture rises toward it; any other
                    // drops by one step.
                    SetCultureRatingValue(rating, rating.rating < kingdomProportion);
                }
                // For example, with AffectPoint 5, ratings A 100, B 0, C 0 and shares A 50, B 25,
                // C 25: A is above its share and falls to 95, while B and C are below theirs and
                // rise to 5. overCount is 2 and belowCount is 1, so A, still the top, falls one
                // more step to 90.
                if ((overCount != belowCount) && overCount > 0 && belowCount > 0)
                {
                    // The top entry is found after the step above. For an all-zero list, it is
                    // null, and SetCultureRatingValue ignores it.
                    CultureRating cultureRating = cultureRecord.culturesRating.FirstOrDefault(x => x.culture == GetMaxCultureByRating(cultureRecord.culturesRating));
                    int difference = (overCount > belowCount) ? (overCount - belowCount) : (belowCount - overCount);
                    for (int i = 0; i < difference; i++) SetCultureRatingValue(cultureRating, overCount <= belowCount);
                }
            }
        }

        /// <summary>
        /// Gives each main culture's share of living lords in the kingdom's non-mercenary clans, as
        /// a rounded percentage. For example, 3 lords of culture A and 1 of culture B give A 75 and
        /// B 25. Lords of a culture outside the list are left out of the total. With no counted
        /// lords, each share is 0/0, which is NaN in float, so every comparison in the caller is
        /// false and each rating falls.
        /// </summary>
        private static List<CultureRating> GetKingdomCultureProportion(Kingdom kingdom)
        {
            List<CultureRating> kingdomCultureProportion = new List<CultureRating>();
            foreach (CultureObject culture in GetCurrentCultureList()) kingdomCultureProportion.Add(new CultureRating(culture, 0));
            int allClanMemberCount = 0;
            foreach (var clan in kingdom.Clans.Where(x => !x.IsUnderMercenaryService))
            {
                CultureRating cultureRating = kingdomCultureProportion.FirstOrDefault(x => x.culture == clan.Culture);
                int clanMemberCount = clan.Lords.Where(x => x.IsAlive).Count();
                if (cultureRating != null)
                {
                    cultureRating.rating += clanMemberCount;
                    allClanMemberCount += clanMemberCount;
                }
            }
            foreach (CultureRating culture in kingdomCultureProportion) culture.rating = (float)Math.Round((culture.rating / allClanMemberCount) * 100);
            return kingdomCultureProportion;
        }

        internal static List<CultureObject> GetCurrentCultureList()
        {
            List<CultureObject> currentCulturelist = new List<CultureObject>();
            // Keeps main cultures that can have settlements, each once.
            foreach (CultureObject culture in MBObjectManager.Instance.GetObjectTypeList<CultureObject>())
            {
                if (culture.IsMainCulture && culture.CanHaveSettlement && !currentCulturelist.Contains(culture))
                {
                    currentCulturelist.Add(culture);
                }
            }
            return currentCulturelist.ToList();
        }

        internal static CultureObject GetCurrentCulture(MBObjectBase mbObjectBase)
        {
            // Only settlements, clans and kingdoms have a culture here; any other type, such as
            // Hero, gives null.
            switch (mbObjectBase.GetType().Name)
            {
                case "Settlement":
                    return ((Settlement)mbObjectBase).Culture;
                case "Clan":
                    return ((Clan)mbObjectBase).Culture;
                case "Kingdom":
                    return ((Kingdom)mbObjectBase).Culture;
                default:
                    return null;
            }
        }

        private static String GetMBObjectName(MBObjectBase mbObjectBase)
        {
            switch (mbObjectBase.GetType().Name)
            {
                case "Settlement":
                    return ((Settlement)mbObjectBase).Name.ToString();
                case "Clan":
                    return ((Clan)mbObjectBase).Name.ToString();
                case "Kingdom":
                    return ((Kingdom)mbObjectBase).Name.ToString();
                default:
                    return "";
            }
        }

        /// <summary>
        /// Assumes the clan has a kingdom, as every clan from GetClanList does.
        /// </summary>
        private static CultureObject GetKingdomCulture(Clan clan)
        {
            return clan.Kingdom.Culture;
        }

        private static CultureObject GetOwnerClanCulture(Settlement settlement)
        {
            return settlement.OwnerClan.Culture;
        }

        internal static CultureObject GetCultureObject(string id)
        {
            return MBObjectManager.Instance.GetObject<CultureObject>(id);
        }

        internal static List<Clan> GetClanList()
        {
            // Clans in a kingdom, excluding bandits and mafia; minor factions are excluded too,
            // except the player clan.
            return Clan.All.Where(x => x.Kingdom != null && !x.IsBanditFaction && !x.IsMafia && (x == Clan.PlayerClan || !x.IsMinorFaction)).ToList();
        }

        internal static List<Settlement> GetSettlementList(bool isVillage = false)
        {
            if (isVillage) return Settlement.All.Where(x => x.IsVillage).ToList();
            // The default covers towns, villages and castles; isVillage narrows it to villages.
            return Settlement.All.Where(x => x.IsTown || x.IsVillage || x.IsCastle).ToList();
        }

        internal static List<Kingdom> GetKingdomList()
        {
            // Kingdom factions whose culture is a main culture; others are neither restored nor
            // ticked.
            return Kingdom.All.Where(x => x.IsKingdomFaction && GetCurrentCultureList().Contains(x.Culture)).ToList();
        }

        internal static void ViewCultureRecord(MBObjectBase mBObject)
        {
            String ratingText = "";
            // Reads the list directly, not through GetCultureRecord, so viewing never creates a
            // record.
            CultureRecord record = records.FirstOrDefault(x => x.mbObject == mBObject);
            if (record != null)
            {
                foreach (CultureRating rating in record.culturesRating)
                {
                    ratingText += $"{rating.culture}" + ": " + $"{rating.rating}" + "\n";
                }
            }
            if (!(ratingText.Length > 0)) ratingText = "There isn't any culture rating record for " + GetMBObjectName(mBObject);
            TextObject title = new TextObject(GetMBObjectName(mBObject) + " Culture Rating");
            InformationManager.ShowInquiry(new InquiryData(title.ToString(), ratingText, true, false,
                "OK", "", () => { }, () => { }, "", 0f, null), true);
        }

        private static void DisplayCultureChangeMessage(MBObjectBase mbObjectBase, CultureObject currentCulture, CultureObject newCulture)
        {
            // Heroes change culture silently, and so does any object whose culture is unchanged.
            if (mbObjectBase.GetType().Name == "Hero") return;
            if (currentCulture == newCulture) return;
            TextObject description = new TextObject("{=culture_change}{name} has changed culture from {culture} to {new_culture}");
            description.SetTextVariable("name", GetMBObjectName(mbObjectBase));
            description.SetTextVariable("culture", currentCulture.Name);
            description.SetTextVariable("new_culture", newCulture.Name);
            InformationManager.DisplayMessage(new InformationMessage(description.ToString()));
        }

        /// <summary>
        /// Nothing goes into the campaign save data; ratings are written through xmlManager in
        /// SaveChangeToXml and restored in LoadCultureFromXml.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {

        }
    }
}
