/*
 * Writes a console line each time the component is enabled or disabled, showing its enabled flag
 * and its object's active state.
 */
using UnityEngine;

public class ActiveListener : MonoBehaviour {
	void OnEnable()
    {
        Debug.Log(string.Format("{0} was enabled, enabled:{2} active:{1} hierarchy:{3}", this, gameObject.activeSelf, enabled, gameObject.activeInHierarchy));
    }

    void OnDisable()
    {
        Debug.Log(string.Format("{0} was disabled, enabled:{2} active:{1} hierarchy:{3}", this, gameObject.activeSelf, enabled, gameObject.activeInHierarchy));
    }
}
