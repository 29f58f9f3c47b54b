using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Persistent page. Extremely simple class for one of the menu categories of pages. Currently it only does
/// one thing, accepts a button click for stopping the current test on a page,
/// disconnecting from MobBob and exiting to start menu.
/// </summary>
public class PersistentPage : MenuPage {

	public void ExitButtonClicked() {
		// Stop is sent before Disconnect so the robot halts while the link is still up, and then
		// the start menu is loaded.
		MobBob.GetInstance().Stop();
		MobBob.GetInstance().Disconnect();
		Application.LoadLevel("MobBobStartMenu");
	}
}
