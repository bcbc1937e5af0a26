/*
 * Logs this object's name and press state whenever NGUI sends it OnPress.
 */
using UnityEngine;

public class OnPressListener : MonoBehaviour {

	private void OnPress (bool isDown) {
		Debug.Log(string.Format("{0} was pressed, isDown:{1}", name, isDown));
	}

}
