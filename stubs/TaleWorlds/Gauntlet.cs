// Stand-in for the game's API (TaleWorlds.Engine.GauntletUI, TaleWorlds.GauntletUI.Data,
// TaleWorlds.ScreenSystem): screen layers and the movies they load. There is no renderer: the top
// screen only holds its layers.
using System.Collections.Generic;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;

namespace TaleWorlds.GauntletUI.Data
{
	public class GauntletMovie
	{
		public GauntletMovie(string movieName, ViewModel dataSource)
		{
			this.MovieName = movieName;
			this.DataSource = dataSource;
		}

		public string MovieName { get; }
		public ViewModel DataSource { get; }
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

		public GauntletMovie LoadMovie(string movieName, ViewModel dataSource)
		{
			return this.Movie = new GauntletMovie(movieName, dataSource);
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
