/*
 * A click toggles TimeManager.Paused and sets the child label to RESUME while paused and to PAUSE
 * otherwise.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class PauseButton : MonoBehaviour
{
	void OnClick () {
		TimeManager.Paused = !TimeManager.Paused;

		UILabel label = GetComponentInChildren<UILabel>();

		if(TimeManager.Paused)
		{
			label.text = "RESUME";
		}else
		{
			label.text = "PAUSE";
		}
	}
}
