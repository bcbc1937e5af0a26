/*
 * Runs the second campaign tutorial on the units at (2, 2) and (2, 0). StartTutorial puts the
 * camera at a fixed locked pose, limits selection, enters MainStep and starts an offline game.
 * MainStep's coroutine makes several temporary changes: it turns enemy control on, disables
 * gestures and the cancel button and forces tile overlays on. It then selects each unit in turn,
 * force-selects its Abilities[1] and shows speech bubbles, undoes those changes and opens a
 * dialog. The dialog button leads to CountdownStep, which restarts music, runs a 10-second
 * countdown, frees camera and selection, starts AI commanders and returns to NotStartedStep.
 */
using System.Collections;
using TickShared;
using UnityEngine;

public class Campaign2TutorialManager : TutorialManager {
    private class MainStep : TutorialStep {
        private string _dialogText = LanguageManager.Translate("tutorial_campaign2_elevation5");

        public override void OnInitialize () {
            _instance.StartCoroutine(DoOnInitialize());
        }

        private IEnumerator DoOnInitialize () {
            // The player's setting is saved here and written back as the coroutine's last line, so
            // the forced true only lasts through the scripted selections.
            bool oldEnemyControl = Preferences.EnemyControlEnabled;
            Preferences.EnemyControlEnabled = true;

            Analytics.SendEvent("Campaign 2 Start");

            Attributes highVagabond = GameModel.Instance.GetUnit(2, 2);
            Attributes lowVagabond = GameModel.Instance.GetUnit(2, 0);
            SceneManager.FinishFadeTransition(1f);
            // Gestures, overlays and the cancel button are set back after the last bubble to fixed
            // values (Enable, false, true), not to values saved here.
            GestureControl.Disable();
            GameModel.Instance.ThisTileOverlayManager.AlwaysShowOverlays = true;
            MainGameTopBar.CancelButtonEnabled = false;

            yield return new WaitForSeconds(1f);

            // Abilities[1] of each unit is the ability force-selected below.
            Ability highSlingshotAbility 
                = highVagabond.GetComponent<AbilityController>().Abilities[1];
            
            UnitSpeechBubble.ShowForUnit(highVagabond, 
                LanguageManager.Translate("tutorial_campaign2_elevation1"), 
                UnitSpeechBubble.BubblePosition.Left);
            yield return new WaitForSeconds(3f);
            UnitSpeechBubble.HideForUnit(highVagabond);
            // Each unit is selected first, then its ability is forced, then the bar HUD panel is
            // hidden, and the selection is cleared once its bubble closes.
            GameModel.Instance.UIController.SelectedCharacter = highVagabond.gameObject;
            GameModel.Instance.UIController.ForceSelectAbility(highSlingshotAbility);
            BarHudPanel.Hide();
            UnitSpeechBubble.ShowForUnit(highVagabond, 
                LanguageManager.Translate("tutorial_campaign2_elevation2"), 
                UnitSpeechBubble.BubblePosition.Left);
            yield return new WaitForSeconds(4f);
            UnitSpeechBubble.HideForUnit(highVagabond);
            // Clears the first unit's selection before the second unit is shown.
            GameModel.Instance.UIController.SelectedCharacter = null;

            Ability lowSlingshotAbility
                = lowVagabond.GetComponent<AbilityController>().Abilities[1];

            UnitSpeechBubble.ShowForUnit(lowVagabond, 
                LanguageManager.Translate("tutorial_campaign2_elevation3"), 
                UnitSpeechBubble.BubblePosition.Left);
            yield return new WaitForSeconds(2f);
            GameModel.Instance.UIController.SelectedCharacter = lowVagabond.gameObject;
            GameModel.Instance.UIController.ForceSelectAbility(lowSlingshotAbility);
            BarHudPanel.Hide();
            UnitSpeechBubble.ShowForUnit(lowVagabond,
                LanguageManager.Translate("tutorial_campaign2_elevation4"),
                UnitSpeechBubble.BubblePosition.Left);
            yield return new WaitForSeconds(3f);
            UnitSpeechBubble.HideForUnit(lowVagabond);
            GameModel.Instance.UIController.SelectedCharacter = null;

            // The dialog opens before input is re-enabled, so the player regains gestures only
            // once the scripted part is over.
            TutorialDialog.Show(_dialogText);
            GestureControl.Enable();
            MainGameTopBar.CancelButtonEnabled = true;
            GameModel.Instance.ThisTileOverlayManager.AlwaysShowOverlays = false;

            Preferences.EnemyControlEnabled = oldEnemyControl;
        }

        public override void OnTutorialDialogButtonClicked () {
            // Only this dialog's text is handled; the first click completes partial text and the
            // next click closes it and advances.
            if (TutorialDialog.FullText == _dialogText) {
                if (!TutorialDialog.TextComplete) {
                    TutorialDialog.CompleteText();
                } else {
                    TutorialDialog.Hide();
                    _instance.ChangeStep(new CountdownStep());
                }
            }
        }
    }

    private class CountdownStep : TutorialStep {
        public override void OnInitialize () {
            _instance.StartCoroutine(DoOnInitialize());
        }

        private IEnumerator DoOnInitialize () {
            Analytics.SendEvent("Campaign 2 End");
            AudioManager.FadeMusic(1f, null);
            yield return new WaitForSeconds(1f);
            AudioManager.PlayMusic("Audio/Music/mus_battle_field", true);

            // Unlike the first campaign, no StartOfflineGame here; StartTutorial already started
            // the game. The 10 matches the 10-second wait that follows.
            GameModel.Instance.StartCountDown(10);
            yield return new WaitForSeconds(10f);

            TutorialUtility.UnlimitSelectability();
            Camera.main.GetComponent<CameraController>().Unlock(CameraController.LockFlags.All);
            GameModel.Instance.StartAiCommanders();
            // Switching to NotStartedStep is what makes IsRunning false.
            _instance.ChangeStep(new NotStartedStep());
        }
    }

    private static Campaign2TutorialManager _instance;

    public static bool IsRunning {
        // Throws while _instance is null, that is before any manager has run Awake.
        get { return !(_instance._step is NotStartedStep); }
    }

    public static void StartTutorial () {
        _instance.SetTutorialStartTime();
        Camera.main.transform.position = new Vector3(1.2f, 19.1f, 21.8f);
        Camera.main.transform.rotation = Quaternion.Euler(new Vector3(50f, 165f, 0f));
        // Locked on all flags until CountdownStep unlocks it.
        Camera.main.GetComponent<CameraController>().Lock(CameraController.LockFlags.All);
        TutorialUtility.LimitSelectabilityToUnit(null);
        _instance.ChangeStep(new MainStep());
        GameModel.Instance.StartOfflineGame();
    }

    protected override void Awake () {
        // Set before base.Awake so the static members reach this object; a later manager would
        // overwrite it.
        _instance = this;
        base.Awake();
    }
}
