using System;
using System.IO;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the module as the example does: loaded once from its built folder, each test on a world of
/// its own in a campaign of its own id.
/// </summary>
internal static class Play
{
	/// <summary>
	/// Three main cultures; the commands and the world file's other elements go around them.
	/// </summary>
	public const string Cultures = @"
		<culture id='vlandia' name='Vlandia' basic='vlandian_recruit' elite='vlandian_squire'>
			<troop id='vlandian_recruit' tier='1'/><troop id='vlandian_squire' tier='2'/>
		</culture>
		<culture id='sturgia' name='Sturgia' basic='sturgian_recruit' elite='sturgian_recruit'>
			<troop id='sturgian_recruit' tier='1'/>
		</culture>
		<culture id='empire' name='Empire' basic='imperial_recruit' elite='imperial_recruit'>
			<troop id='imperial_recruit' tier='1'/><troop id='imperial_noble_cavalry' tier='4'/><troop id='imperial_legionary' tier='5'/>
			<troop id='imperial_militia' tier='2'/><troop id='imperial_guard' name='{=g}Guard' tier='2'/><troop id='empire_mercenary' tier='2'/>
		</culture>";

	static Play()
	{
		MBSubModuleBase.LoadModule(Program.ModuleFolder);
	}

	/// <summary>
	/// The text of the open pop-up.
	/// </summary>
	public static string PopUp => ((InquiryData)InformationManager.OpenInquiry).Text;

	public static string RecordFile => Path.Combine(Program.ModuleFolder, "bin", "Win64_Shipping_Client", "CampaignSaves", Campaign.Current.UniqueGameId + "_culture_record.xml");

	public static T Find<T>(string id) where T : MBObjectBase => MBObjectManager.Instance.GetObject<T>(id);

	/// <summary>
	/// Builds the world from its kingdoms and clans and starts a new campaign (or the campaign of the
	/// given id again); returns what it printed.
	/// </summary>
	public static string Start(string kingdomsAndClans, string campaignId = null)
	{
		// A report screen that a failed test left open would keep the next one from opening.
		Program.Screen?.Click("Close");
		World.Load(XElement.Parse("<world>" + Cultures + kingdomsAndClans + "</world>"));
		return Output(() => Campaign.Start(campaignId ?? Guid.NewGuid().ToString()));
	}

	/// <summary>
	/// Runs the example's commands; returns what they printed.
	/// </summary>
	public static string Run(params string[] commands)
	{
		return Output(() => Array.ForEach(commands, Program.Run));
	}

	public static string Output(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return output.ToString();
	}
}
