/*
 * Runs the lobby's intro zoom and two buttons that open web pages. When the army-management scene
 * info asks for an intro, Start enlarges the tween object 100 times, and once the delay has
 * passed, Update eases it back toward unit scale every frame through iTween.Vector3Update. Both
 * buttons share one handler that picks the page by which object was clicked, and OnDestroy removes
 * the handlers that Start added.
 */
using UnityEngine;
using System.Collections;
using TickShared;

public class Lobby : MonoBehaviour {
	#region Consts
	private const float kTweenDelay = 0f;
	private const float kTweenSpeed = 5f;
	
	private static readonly Vector3 kTweenStartScale = new Vector3(100f, 100f, 1f);
	#endregion // Consts
	
	#region Exposed vars
	[SerializeField] private GameObject _tweenObject;
	[SerializeField] private GameObject _feedbackButton;
	[SerializeField] private GameObject _bugsButton;
	#endregion // Exposed vars
	
	#region Vars
	private bool _tweenStarted;
	#endregion // Vars

	#region Unity
	protected virtual void Awake() {
		_tweenStarted = false;
	}

	protected virtual void Start() {
		
		if (SceneManager.ArmyManagementInfo != null && SceneManager.ArmyManagementInfo.DoIntro) {
			_tweenObject.transform.localScale = kTweenStartScale;
			StartCoroutine(TweenAfterDelay(kTweenDelay));
		}

		UIEventListener.Get(_feedbackButton).onClick += HandleButtonOnClick;
		UIEventListener.Get(_bugsButton).onClick += HandleButtonOnClick;
	}

	protected virtual void Update() {
		if (_tweenStarted) {
			// Runs every frame once the flag is set. Scale approaches (1, 1, 1) at a rate set by
			// kTweenSpeed, with no fixed end.
			_tweenObject.transform.localScale = iTween.Vector3Update(_tweenObject.transform.localScale, Vector3.one, kTweenSpeed);
		}
	}

	protected virtual void OnDestroy() {
		UIEventListener.Get(_feedbackButton).onClick -= HandleButtonOnClick;
		UIEventListener.Get(_bugsButton).onClick -= HandleButtonOnClick;
	}
	#endregion // Unity
	
	#region Helpers
	private IEnumerator TweenAfterDelay(float delay) {
		_tweenObject.transform.localScale = kTweenStartScale;
		yield return new WaitForSeconds(delay);
		_tweenStarted = true;
	}
	#endregion // Helpers

	#region Event handlers
	/// <summary>
	/// Clicks from any other object do nothing.
	/// </summary>
	private void HandleButtonOnClick(GameObject clickedObject) {
		if (clickedObject == _feedbackButton) {
			Application.OpenURL("https://www.surveymonkey.com/s/tickfeedback");
		} else if (clickedObject == _bugsButton) {
			Application.OpenURL("https://www.surveymonkey.com/s/tickbugs");
		}
	}
	#endregion // Event handlers
    
}
