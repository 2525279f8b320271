// Stand-in for the game's API (TaleWorlds.Engine.GauntletUI, TaleWorlds.GauntletUI.Data,
// TaleWorlds.ScreenSystem): screen layers and the movies they load from the module's prefabs. There is
// no renderer: the top screen holds its layers, and the host reads a movie's bound values and clicks
// its buttons.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace TaleWorlds.GauntletUI.Data
{
	/// <summary>
	/// A prefab bound to its view model: each attribute value "@Name" binds the property Name and each
	/// Command.Click the method of that name.
	/// </summary>
	public class GauntletMovie
	{
		private readonly XDocument prefab;

		public GauntletMovie(XDocument prefab, ViewModel dataSource)
		{
			this.prefab = prefab;
			this.DataSource = dataSource;
			foreach (XAttribute attribute in prefab.Descendants().Attributes())
			{
				bool bound = attribute.Name == "Command.Click" ? dataSource.GetType().GetMethod(attribute.Value, Type.EmptyTypes) != null : !attribute.Value.StartsWith("@") || dataSource.GetType().GetProperty(attribute.Value.Substring(1)) != null;
				if (!bound)
				{
					throw new InvalidOperationException($"{dataSource.GetType().Name} has nothing to bind to {attribute.Name}=\"{attribute.Value}\"");
				}
			}
		}

		public ViewModel DataSource { get; }

		/// <summary>
		/// Each widget that binds something, a line each: its command in brackets, then each bound
		/// property with its value.
		/// </summary>
		public IEnumerable<string> Widgets => this.prefab.Descendants().Select(x => string.Join(" ", x.Attributes().Select(this.Describe).Where(y => y != null))).Where(x => x.Length > 0);

		public object GetValue(string property)
		{
			return this.DataSource.GetType().GetProperty(property).GetValue(this.DataSource);
		}

		/// <summary>
		/// Clicks the button bound to the command; a button whose IsEnabled or IsVisible binding is
		/// false does nothing.
		/// </summary>
		public void Click(string command)
		{
			XElement button = this.prefab.Descendants().First(x => (string)x.Attribute("Command.Click") == command);
			foreach (string state in new[] { "IsEnabled", "IsVisible" })
			{
				string binding = (string)button.Attribute(state);
				if (binding != null && binding.StartsWith("@") && !(bool)this.GetValue(binding.Substring(1)))
				{
					return;
				}
			}
			this.DataSource.GetType().GetMethod(command, Type.EmptyTypes).Invoke(this.DataSource, null);
		}

		private string Describe(XAttribute attribute)
		{
			if (attribute.Name == "Command.Click")
			{
				return $"[{attribute.Value}]";
			}
			return attribute.Value.StartsWith("@") ? $"{attribute.Value.Substring(1)}={this.GetValue(attribute.Value.Substring(1))}" : null;
		}
	}
}

namespace TaleWorlds.Engine.GauntletUI
{
	public class GauntletLayer
	{
		public GauntletLayer(int localOrder, string categoryId, bool shouldClear)
		{
		}

		public InputRestrictions InputRestrictions { get; } = new InputRestrictions();
		public bool IsFocusLayer { get; set; }
		public GauntletMovie Movie { get; private set; }

		/// <summary>
		/// Binds GUI/Prefabs/NAME.xml of the first loaded module that has it.
		/// </summary>
		public GauntletMovie LoadMovie(string movieName, ViewModel dataSource)
		{
			string path = MBSubModuleBase.Loaded.Select(x => Path.Combine(x.ModuleFolder, "GUI", "Prefabs", movieName + ".xml")).FirstOrDefault(File.Exists);
			if (path == null)
			{
				throw new FileNotFoundException("No loaded module has the movie " + movieName);
			}
			return this.Movie = new GauntletMovie(XDocument.Load(path), dataSource);
		}

		public void ReleaseMovie(GauntletMovie movie)
		{
			if (this.Movie == movie)
			{
				this.Movie = null;
			}
		}
	}

	/// <summary>
	/// There is no input here to restrict.
	/// </summary>
	public class InputRestrictions
	{
		public void SetInputRestrictions(bool isMouseVisible, InputUsageMask mask)
		{
		}

		public void ResetInputRestrictions()
		{
		}
	}
}

namespace TaleWorlds.ScreenSystem
{
	using TaleWorlds.Engine.GauntletUI;

	public class ScreenBase
	{
		public List<GauntletLayer> Layers { get; } = new List<GauntletLayer>();

		public void AddLayer(GauntletLayer layer)
		{
			this.Layers.Add(layer);
		}

		public void RemoveLayer(GauntletLayer layer)
		{
			this.Layers.Remove(layer);
		}
	}

	public static class ScreenManager
	{
		/// <summary>
		/// The campaign's map screen.
		/// </summary>
		public static ScreenBase TopScreen { get; internal set; } = new ScreenBase();

		public static void TrySetFocus(GauntletLayer layer)
		{
			layer.IsFocusLayer = true;
		}
	}
}
