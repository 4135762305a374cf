/*
 * Registers itself as the rating-prompt delegate on Awake, always allows the prompt, and rewrites
 * the prompt message setting just before each display.
 */
using UnityEngine;
using VoxelBusters.NativePlugins;
using VoxelBusters.NativePlugins.NativeFeatureUsages.RateMyApp;

/// <summary>
/// Demonstrates the usage of rate my app feature.
/// </summary>
public class RateMyAppAdvanced : MonoBehaviour, IRateMyAppDelegate
{
    #region Unity Methods

    void Awake ()
	{
		// Assigning this object as Delegate routes the two callbacks below to it.
		NPBinding.Utility.RateMyApp.Delegate   = this;
	}
    #endregion

    #region IRateMyAppDelegate Methods

    public bool CanShowRateMyAppDialog ()
	{
		return true;
        // if bool value is FALSE, rate my app run loop will be stoped prior to showing rate my app dialog
    }

	public void OnBeforeShowingRateMyAppDialog ()
	{
		NPSettings.Utility.RateMyApp.Message = "My own localised message";
	}
    #endregion
}
