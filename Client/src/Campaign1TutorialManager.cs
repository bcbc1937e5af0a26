/*
 * Runs the first campaign tutorial as a chain of steps that reach the manager through the static
 * _instance set in Awake. StartTutorial puts the camera at a fixed locked pose, limits selection,
 * enters MainStep and starts an offline game. MainStep's coroutine shows speech bubbles for the
 * unit at (1, 4), waits for it to reach 2 energy, moves it to (3, 3) and opens a dialog. Clicking
 * the dialog button moves on to CountdownStep, which restarts the battle music, runs a 10-second
 * countdown, frees camera and selection and starts the AI commanders.
 */
using System.Collections;
using UnityEngine;
using TickShared;

public class Campaign1TutorialManager : TutorialManager {
    private class MainStep : TutorialStep {
        /// <summary>
        /// Translated once when the step is built; the button handler compares the dialog's current
        /// text against it to recognise this dialog.
        /// </summary>
        private string _dialogText = LanguageManager.Translate("tutorial_campaign1_energy3");

        public override void OnInitialize () {
            // The timed sequence runs as a coroutine hosted on the manager, so OnInitialize
            // returns at once.
            _instance.StartCoroutine(DoOnInitialize());
        }

        private IEnumerator DoOnInitialize () {
            Analytics.SendEvent("Campaign 1 Start");
            SceneManager.FinishFadeTransition(1f);
            yield return new WaitForSeconds(1f);


            Attributes vagabond = GameModel.Instance.GetUnit(1, 4);
            UnitSpeechBubble.ShowForUnit(vagabond, 
                LanguageManager.Translate("tutorial_campaign1_energy1"), 
                UnitSpeechBubble.BubblePosition.Left);

            yield return new WaitForSeconds(2f);

            UnitSpeechBubble.HideForUnit(vagabond);


            // Polls once per frame with no timeout until the unit has at least 2 energy.
            while (vagabond.Energy < 2) {
                yield return null;
            }
            AbilityController abilityController = vagabond.GetComponent<AbilityController>();
            // Abilities[0] is taken as the move and aimed at tile (3, 3).
            Ability moveAbility = abilityController.Abilities[0];
            abilityController.UseAbility(moveAbility, new Vector2i(3, 3));
            yield return new WaitForSeconds(2f);

            UnitSpeechBubble.ShowForUnit(vagabond,
                LanguageManager.Translate("tutorial_campaign1_energy2"),
                UnitSpeechBubble.BubblePosition.Left);
            yield return new WaitForSeconds(3f);

            UnitSpeechBubble.HideForUnit(vagabond);


            TutorialDialog.Show(_dialogText);
        }

        public override void OnTutorialDialogButtonClicked () {
            // Clicks while any other text is showing are ignored.
            if (TutorialDialog.FullText == _dialogText) {
                // The first click on partly revealed text reveals the rest; a click on the
                // complete text closes the dialog and advances.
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
            Analytics.SendEvent("Campaign 1 End");
            AudioManager.FadeMusic(1f, null);

            yield return new WaitForSeconds(1f);
            AudioManager.PlayMusic("Audio/Music/mus_battle_field", true);
            // The countdown of 10 matches the 10-second wait below, after which control passes to
            // the player and AI commanders.
            GameModel.Instance.StartCountDown(10);
            GameModel.Instance.StartOfflineGame();
            yield return new WaitForSeconds(10f);

            TutorialUtility.UnlimitSelectability();
            Camera.main.GetComponent<CameraController>().Unlock(CameraController.LockFlags.All);
            GameModel.Instance.StartAiCommanders();
            // Returning to NotStartedStep is what makes IsRunning report false.
            _instance.ChangeStep(new NotStartedStep());
        }
    }

    private static Campaign1TutorialManager _instance;

    public static bool IsRunning {
        // Throws if no manager has run Awake, because _instance is then null.
        get { return !(_instance._step is NotStartedStep); }
    }

    public static void StartTutorial () {
        _instance.SetTutorialStartTime();
        Camera.main.transform.position = new Vector3(-8.1f, 19.1f, 4.2f);
        Camera.main.transform.rotation = Quaternion.Euler(new Vector3(50f, 75f, 0f));
        // Stays locked on every flag until CountdownStep unlocks it.
        Camera.main.GetComponent<CameraController>().Lock(CameraController.LockFlags.All);
        TutorialUtility.LimitSelectabilityToUnit(null);
        _instance.ChangeStep(new MainStep());
        GameModel.Instance.StartOfflineGame();
    }

    protected override void Awake () {
        // Assigned before base.Awake so the static members reach this object; a second manager in
        // the scene would replace it.
        _instance = this;
        base.Awake();
    }
}
