// The game's part, played from standard input: loads the built module through the stand-in game,
// builds the world from the world file, starts the campaign and runs one command a line, printing
// what each brings.
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ScreenSystem;

public static class Program
{
	/// <summary>
	/// Reads the "ModuleFolder" entry of the assembly's metadata attributes; if no such entry
	/// exists, First throws before anything is loaded.
	/// </summary>
	public static string ModuleFolder => typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(x => x.Key == "ModuleFolder").Value;

	/// <summary>
	/// The movie of the screen's top layer, while one is open.
	/// </summary>
	public static GauntletMovie Screen => ScreenManager.TopScreen.Layers.LastOrDefault()?.Movie;

	/// <summary>
	/// args[0] is the world file and args[1] the campaign's unique id. The module is loaded first
	/// so that Campaign.Start can pass the game start to its sub-modules. The world is built before
	/// the start so that its objects already exist when the session-launched listeners run.
	/// </summary>
	public static void Main(string[] args)
	{
		MBSubModuleBase.LoadModule(ModuleFolder);
		World.Load(XElement.Load(args[0]));
		Campaign.Start(args[1]);
		for (string line; (line = Console.ReadLine()) != null;)
		{
			Run(line);
		}
	}

	public static void Run(string line)
	{
		// The inquiry open before the command is kept so that, afterwards, only an inquiry the
		// command newly opened gets printed.
		object inquiry = InformationManager.OpenInquiry;
		// Empty entries are dropped, so extra spaces do no harm. A blank line gives no words,
		// FirstOrDefault yields null, and the help text is printed.
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// Any failure is printed as "cannot LINE: message" and the loop goes on to the next line.
		// Examples are a missing word (index out of range), a non-number after days, or no match
		// in First.
		try
		{
			switch (words.FirstOrDefault())
			{
				case "days":
					Campaign.Current.PassDays(int.Parse(words[1]));
					break;
				case "menu":
					foreach (GameMenuOption option in Campaign.Current.GetMenuOptions(words[1]))
					{
						Console.WriteLine($"{option.OptionId}: {option.Text}");
					}
					break;
				case "option":
					Campaign.Current.SelectMenuOption(words[1], words[2]);
					break;
				case "yes":
				case "no":
					// With no inquiry open, Answer finds neither inquiry type and does nothing.
					InformationManager.Answer(words[0] == "yes");
					break;
				case "pick":
					// If the open inquiry is a yes/no InquiryData, the cast throws; if none is
					// open, reading InquiryElements throws. Only a one-word title can be matched,
					// since the line is split on spaces.
					InquiryElement choice = ((MultiSelectionInquiryData)InformationManager.OpenInquiry).InquiryElements.First(x => x.Title == words[1]);
					InformationManager.Answer(true, new() { choice });
					break;
				case "save":
					Campaign.Current.Save();
					break;
				case "kingdom":
					Campaign.Current.FoundKingdom(words[1], Clan.All.First(x => x.StringId == words[2]));
					break;
				case "show":
					Show();
					break;
				case "click":
					// With no layer, or a layer without a movie, Screen is null and this throws
					// into the catch.
					Screen.Click(words[1]);
					break;
				// This does nothing itself; the widget listing below, which runs after every
				// command, prints the screen.
				case "screen":
					break;
				default:
					Console.WriteLine("commands: days N, menu MENU, option MENU OPTION, yes, no, pick CULTURE, save, kingdom ID CLAN, show, click COMMAND, screen");
					break;
			}
		}
		catch (Exception e)
		{
			Console.WriteLine($"cannot {line}: {e.Message}");
		}
		// This runs after every command, including a failed one, and indents each widget line of
		// the top movie by two spaces.
		foreach (string widget in Screen?.Widgets ?? Enumerable.Empty<string>())
		{
			Console.WriteLine("  " + widget);
		}
		// An inquiry left unanswered is not reprinted. For example, "days 1" while a prompt is
		// still open prints nothing for it.
		if (InformationManager.OpenInquiry != null && InformationManager.OpenInquiry != inquiry)
		{
			PrintInquiry();
		}
	}

	private static void PrintInquiry()
	{
		switch (InformationManager.OpenInquiry)
		{
			case InquiryData data:
				Console.WriteLine($"[{data.TitleText}] {data.Text}\n  yes: {data.AffirmativeText}" + (data.IsNegativeOptionShown ? $"  no: {data.NegativeText}" : ""));
				break;
			case MultiSelectionInquiryData selection:
				Console.WriteLine($"[{selection.TitleText}] {selection.DescriptionText}\n  pick: {string.Join(", ", selection.InquiryElements.Select(x => x.Title))}  no: {selection.NegativeText}");
				break;
		}
	}

	private static void Show()
	{
		foreach (Kingdom kingdom in Kingdom.All)
		{
			Console.WriteLine($"kingdom {kingdom.StringId}: {kingdom.Culture.StringId}, ruled by {kingdom.Leader.StringId}");
		}
		foreach (Clan clan in Clan.All)
		{
			Console.WriteLine($"clan {clan.StringId}: {clan.Culture.StringId}" + (clan.Kingdom == null ? "" : $", in {clan.Kingdom.StringId}"));
		}
		foreach (Settlement settlement in Settlement.All)
		{
			// Anything that is neither a town nor a castle is labelled village. A village's owner
			// is read through the settlement it is bound to.
			Console.WriteLine($"{(settlement.IsTown ? "town" : settlement.IsCastle ? "castle" : "village")} {settlement.StringId}: {settlement.Culture.StringId}, owned by {settlement.OwnerClan.StringId}");
			foreach (Hero notable in settlement.Notables)
			{
				// Empty volunteer slots print as "-", so every one of the slots shows up.
				Console.WriteLine($"  notable {notable.StringId}: {notable.Culture.StringId}, volunteers {string.Join(" ", notable.VolunteerTypes.Select(x => x?.StringId ?? "-"))}");
			}
		}
	}
}
