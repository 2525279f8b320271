/*
 * Loads the mod's JSON settings from config.json, located next to the assembly, when the module
 * loads. It adds the Behavior campaign behavior when a campaign game starts. The settings end up
 * in the static Config property, which XmlManager reads to decide which entity types to record.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Reflection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
namespace ChangingCulture
{
    /// <summary>
    /// Thrown by XmlManager when a kingdom, clan or settlement entry cannot be written; the message
    /// lists the entity's ids and cultures.
    /// </summary>
    internal class XmlWritingException : Exception
    {
        public XmlWritingException() { }
        public XmlWritingException(string message) : base(message) { }
        public XmlWritingException(string message, Exception inner) : base(message, inner) { }
    }
    internal class SubModule : MBSubModuleBase
    {
        /// <summary>
        /// Computed once, when the type is first used, from the folder of the running mod assembly.
        /// </summary>
        private static readonly string ConfigFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "config.json");
        /// <summary>
        /// Assigned only by LoadConfig; XmlManager reads its EnableChange flags on every record
        /// rewrite.
        /// </summary>
        public static Config Config
        {
            get;
            private set;
        }
        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            LoadConfig();
        }

        protected override void OnBeforeInitialModuleScreenSetAsRoot()
        {
            base.OnBeforeInitialModuleScreenSetAsRoot();
        }

        protected override void OnGameStart(TaleWorlds.Core.Game game, IGameStarter gameStarterObject)
        {
            InformationManager.DisplayMessage(new InformationMessage("ChangingCulture OnGameStart"));
            // Other game types get only the on-screen message and no behavior.
            if (game.GameType is Campaign)
            {
                CampaignGameStarter campaignGameStarter = (CampaignGameStarter)gameStarterObject;
                campaignGameStarter.AddBehavior(new Behavior());
            }
        }
        private static void LoadConfig()
        {
            // A missing file returns early, leaving Config unassigned.
            if (!File.Exists(ConfigFilePath))
            {
                return;
            }
            try
            {
                Config = JsonConvert.DeserializeObject<Config>(File.ReadAllText(ConfigFilePath));
            }
            catch
            {
                // Any read or deserialization failure is replaced by this generic exception, and
                // the original error is dropped.
                throw new Exception("Config Encounter Errors.");
            }
        }
    }
}
