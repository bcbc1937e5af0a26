/*
 * Debug overlay page that flips stored preference flags. Start attaches one shared click handler
 * to all nine buttons, and OnDestroy detaches it from the same nine. HandleOnClick picks the
 * action by comparing the clicked object with each field. Update rewrites eight button labels
 * every frame straight from Preferences, so a label changes on the frame after a toggle or a reset
 * with no extra refresh code. The reset button's label is not touched.
 */
using UnityEngine;

public class DebugPrefsMenu : OverlayPage {
	[SerializeField] private GameObject _resetPrefsButton;
	[SerializeField] private GameObject _tutorialBattle1Button;
	[SerializeField] private GameObject _signUpEmailButton;
	[SerializeField] private GameObject _amTutorialButton;
	[SerializeField] private GameObject _isForMobileButton;
	[SerializeField] private GameObject _toastPressesButton;
	[SerializeField] private GameObject _playFlowTutorialButton;
	[SerializeField] private GameObject _relicsTutorialButton;
	[SerializeField] private GameObject _upgradeTutorialButton;

	protected virtual void Start() {
		UIEventListener.Get(_resetPrefsButton).onClick += HandleOnClick;
		UIEventListener.Get(_tutorialBattle1Button).onClick += HandleOnClick;
		UIEventListener.Get(_signUpEmailButton).onClick += HandleOnClick;
		UIEventListener.Get(_amTutorialButton).onClick += HandleOnClick;
		UIEventListener.Get(_playFlowTutorialButton).onClick += HandleOnClick;
		UIEventListener.Get(_relicsTutorialButton).onClick += HandleOnClick;
		UIEventListener.Get(_upgradeTutorialButton).onClick += HandleOnClick;
		UIEventListener.Get(_isForMobileButton).onClick += HandleOnClick;
		UIEventListener.Get(_toastPressesButton).onClick += HandleOnClick;
	}

	protected virtual void OnDestroy() {
		UIEventListener.Get(_resetPrefsButton).onClick -= HandleOnClick;
		UIEventListener.Get(_tutorialBattle1Button).onClick -= HandleOnClick;
		UIEventListener.Get(_signUpEmailButton).onClick -= HandleOnClick;
		UIEventListener.Get(_amTutorialButton).onClick -= HandleOnClick;
		UIEventListener.Get(_playFlowTutorialButton).onClick -= HandleOnClick;
		UIEventListener.Get(_relicsTutorialButton).onClick -= HandleOnClick;
		UIEventListener.Get(_upgradeTutorialButton).onClick -= HandleOnClick;
		UIEventListener.Get(_isForMobileButton).onClick -= HandleOnClick;
		UIEventListener.Get(_toastPressesButton).onClick -= HandleOnClick;
	}

	/// <summary>
	/// Each call reads the first UILabel under the button, once per label per frame. The labels
	/// therefore follow any change to Preferences, including one made outside this menu.
	/// </summary>
	protected virtual void Update() {
		_tutorialBattle1Button.GetComponentInChildren<UILabel>().text = "Tutorial Battle 1: " + (Preferences.TutorialBattle1Finished ? "Finished" : "Unfinished");
		_signUpEmailButton.GetComponentInChildren<UILabel>().text = "Sign Up Email: " + (Preferences.SignUpEmailFinished ? "Finished" : "Unfinished");
		_amTutorialButton.GetComponentInChildren<UILabel>().text = "AM Tutorial: " + (Preferences.ArmyManagementTutorialFinished ? "Finished" : "Unfinished");
		_playFlowTutorialButton.GetComponentInChildren<UILabel>().text = "Play Flow Tutorial: " + (Preferences.PlayFlowTutorialFinished ? "Finished" : "Unfinished");
		_relicsTutorialButton.GetComponentInChildren<UILabel>().text = "Leveling/Relics Tutorial: " + (Preferences.RelicsTutorialFinished ? "Finished" : "Unfinished");
		_upgradeTutorialButton.GetComponentInChildren<UILabel>().text = "Upgrade Tutorial: " + (Preferences.UpgradeTutorialFinished ? "Finished" : "Unfinished");
		// This flag is shown as Mobile when true and Tablet when false, rather than Finished or
		// Unfinished.
		_isForMobileButton.GetComponentInChildren<UILabel>().text = "UI Mode: " + (Preferences.IsForMobile ? "Mobile" : "Tablet");
		_toastPressesButton.GetComponentInChildren<UILabel>().text = "Toast Presses: " + (Preferences.PressToastEnabled ? "Enabled" : "Disabled");
	}

	private void HandleOnClick(GameObject clickedObject) {
		// Reset changes the stored values. The new values show up through Update on the next
		// frame.
		if (clickedObject == _resetPrefsButton) {
			Preferences.Reset();
		} else if (clickedObject == _tutorialBattle1Button) {
			Preferences.TutorialBattle1Finished = !Preferences.TutorialBattle1Finished;
		} else if (clickedObject == _signUpEmailButton) {
			Preferences.SignUpEmailFinished = !Preferences.SignUpEmailFinished;
		} else if (clickedObject == _amTutorialButton) {
			// The overlay closes only when the army management tutorial flag has just become
			// unfinished and no tutorial is running. For example, Finished with no active
			// tutorial, then one click, gives Unfinished and Close. A click that makes the flag
			// Finished leaves the menu open.
			Preferences.ArmyManagementTutorialFinished = !Preferences.ArmyManagementTutorialFinished;
			if (!Preferences.ArmyManagementTutorialFinished && !ArmyManagementTutorialManager.IsTutorialActive) {
				ParentOverlay.Close();
			}
		} else if (clickedObject == _playFlowTutorialButton) {
			Preferences.PlayFlowTutorialFinished = !Preferences.PlayFlowTutorialFinished;
		} else if (clickedObject == _relicsTutorialButton) {
			Preferences.RelicsTutorialFinished = !Preferences.RelicsTutorialFinished;
		} else if (clickedObject == _upgradeTutorialButton) {
			Preferences.UpgradeTutorialFinished = !Preferences.UpgradeTutorialFinished;
		} else if (clickedObject == _isForMobileButton) {
			Preferences.IsForMobile = !Preferences.IsForMobile;
		} else if (clickedObject == _toastPressesButton) {
			Preferences.PressToastEnabled = !Preferences.PressToastEnabled;
		}
	}
}
