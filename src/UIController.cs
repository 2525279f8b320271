/*
 * Opens and closes the settlement culture screen as a Gauntlet layer on the current top screen.
 * The layer, the loaded movie and the view model are kept in static fields on Behavior, so the two
 * methods share that state with each other and with Behavior. Creation does nothing while a layer
 * already exists, which keeps repeated calls from stacking screens. Deletion clears all three
 * fields so the next creation starts from a fresh view model.
 */
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.ScreenSystem;

namespace ChangingCulture
{
    internal class UIController
    {
        /// <summary>
        /// type and currentPage reach the SettlementVM constructor only when no view model is
        /// stored; an existing one is reused and just refreshed.
        /// </summary>
        public static void CreateVMLayer(ScreenTabType type = ScreenTabType.Towns, int currentPage = 1)
        {
            try
            {
                if (Behavior.gauntletLayer == null)
                {
                    Behavior.gauntletLayer = new GauntletLayer(2000, "GauntletLayer", false);
                    if (Behavior.settlementVM == null)
                    {
                        Behavior.settlementVM = new VM.SettlementVM(type, currentPage);
                    }
                    // Refreshing before LoadMovie means the movie binds to up-to-date values.
                    Behavior.settlementVM.RefreshValues();
                    Behavior.gauntletMovie = (GauntletMovie)Behavior.gauntletLayer.LoadMovie("ViewSettlementCulture", Behavior.settlementVM);
                    // All input is captured by this layer while it is open; DeleteVMLayer resets
                    // these restrictions.
                    Behavior.gauntletLayer.InputRestrictions.SetInputRestrictions(true, InputUsageMask.All);
                    ScreenManager.TopScreen.AddLayer(Behavior.gauntletLayer);
                    Behavior.gauntletLayer.IsFocusLayer = true;
                    ScreenManager.TrySetFocus(Behavior.gauntletLayer);
                }
            }
            catch (System.Exception e)
            {
                // Failures are shown in game and written to the console instead of propagating to
                // the caller.
                InformationManager.DisplayMessage(new InformationMessage(e.ToString()));
                System.Console.WriteLine(e);
            }
        }

        public static void DeleteVMLayer()
        {
            ScreenBase topScreen = ScreenManager.TopScreen;
            if (Behavior.gauntletLayer != null)
            {
                // Restrictions and focus are released before the movie and layer are removed.
                Behavior.gauntletLayer.InputRestrictions.ResetInputRestrictions();
                Behavior.gauntletLayer.IsFocusLayer = false;
                if (Behavior.gauntletMovie != null)
                {
                    Behavior.gauntletLayer.ReleaseMovie(Behavior.gauntletMovie);
                }
                // Removes the layer from whatever screen is on top at the time of the call.
                topScreen.RemoveLayer(Behavior.gauntletLayer);
            }
            // The fields are cleared even when no layer existed, so a stored view model is always
            // discarded.
            Behavior.gauntletLayer = null;
            Behavior.gauntletMovie = null;
            Behavior.settlementVM = null;
        }
    }
}
