/*
 * Holds the last-awakened panel as the parent that FloatingText labels spawn under.
 */
using UnityEngine;

public class GUIEffectsPanel : MonoBehaviour
{

	public static GUIEffectsPanel Instance;

	private void Awake()
	{
		Instance = this;
	}
}
