// Stand-in for the game's API (TaleWorlds.MountAndBlade): the sub-module base class, and the game's
// part of loading a module from its folder and starting its sub-modules with a game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
	public abstract class MBSubModuleBase
	{
		/// <summary>
		/// The sub-modules the game has loaded; each game start is passed to all of them.
		/// </summary>
		public static List<MBSubModuleBase> Loaded { get; } = new List<MBSubModuleBase>();
		/// <summary>
		/// The folder of the module this sub-module was loaded from.
		/// </summary>
		public string ModuleFolder { get; private set; }

		protected internal virtual void OnSubModuleLoad()
		{
		}

		protected internal virtual void OnBeforeInitialModuleScreenSetAsRoot()
		{
		}

		protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
		{
		}

		/// <summary>
		/// Reads the module's SubModule.xml, loads each DLL it names from bin/Win64_Shipping_Client
		/// (each folder gets its own copy of the assembly), creates the sub-module class and starts it.
		/// </summary>
		public static void LoadModule(string moduleFolder)
		{
			string binFolder = Path.Combine(Path.GetFullPath(moduleFolder), "bin", "Win64_Shipping_Client");
			AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
			{
				string path = Path.Combine(binFolder, new AssemblyName(args.Name).Name + ".dll");
				return File.Exists(path) ? Assembly.LoadFrom(path) : null;
			};
			foreach (XElement subModuleElement in XDocument.Load(Path.Combine(moduleFolder, "SubModule.xml")).Descendants("SubModule"))
			{
				Assembly assembly = Assembly.LoadFile(Path.Combine(binFolder, subModuleElement.Element("DLLName").Attribute("value").Value));
				Type type = assembly.GetType(subModuleElement.Element("SubModuleClassType").Attribute("value").Value, true);
				MBSubModuleBase subModule = (MBSubModuleBase)Activator.CreateInstance(type, true);
				subModule.ModuleFolder = moduleFolder;
				subModule.OnSubModuleLoad();
				subModule.OnBeforeInitialModuleScreenSetAsRoot();
				Loaded.Add(subModule);
			}
		}

		public static void StartGame(Game game, IGameStarter gameStarter)
		{
			foreach (MBSubModuleBase subModule in Loaded)
			{
				subModule.OnGameStart(game, gameStarter);
			}
		}
	}
}
