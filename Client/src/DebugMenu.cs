/*
 * Root debug overlay. Create instantiates the menu prefab from Resources, and Start builds one
 * button per prefab found in the submenu folder, plus a log marker button. A click on a submenu
 * button loads that prefab again by the button's label text and pushes a new instance onto the
 * parent overlay. Because of that, a button's label text and its prefab name must stay equal.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class DebugMenu : OverlayPage
{
	private const string kPrefabPath = "UI/Prompts/Debug/DebugMenu";
	private const string kSubmenuPath = "UI/Prompts/Debug/Submenus";

	[SerializeField] private UIGrid _submenuButtonGrid;

	//--- Private Members ---
	private GameObject _markerButton;


	//--- Public Functions ---
	public static DebugMenu Create()
	{
		GameObject prefab = (GameObject) Resources.Load(kPrefabPath);
		GameObject spawned = (GameObject) GameObject.Instantiate(prefab);

		// GetComponent returns null if the spawned prefab's root has no DebugMenu component.
		DebugMenu debugMenu = spawned.GetComponent<DebugMenu>();
		return debugMenu;
	}


	//--- Overridable Functions ---
	protected virtual void Start()
	{
		List<string> submenuNames = new List<string>();
		// Only the names of the loaded prefabs are kept, and buttons are created from them in the
		// order LoadAll returns.
		UnityEngine.Object[] submenus = Resources.LoadAll( kSubmenuPath, typeof(GameObject) );
		foreach ( GameObject menu in submenus )
		{
			submenuNames.Add( menu.name );
		}

		for ( int i = 0; i < submenuNames.Count; ++i )
		{
			GameObject submenuButton = GenericUi.CreateButton( _submenuButtonGrid.gameObject, submenuNames[i], 220f, 100f );
			UIEventListener.Get(submenuButton).onClick += HandleOnClick;
		}

		_markerButton = GenericUi.CreateButton( _submenuButtonGrid.gameObject, "Log Marker", 220f, 100f );
		UIEventListener.Get(_markerButton).onClick += HandleOnClick;
	}

	protected virtual void Update()
	{
		// The counter is read on every frame, so the label follows any change to
		// Preferences.LogMarkerCounter.
		_markerButton.GetComponentInChildren<UILabel>().text = "Insert Log Marker " + Preferences.LogMarkerCounter;
	}

	protected virtual void OnDestroy()
	{
		foreach( Transform childTransform in _submenuButtonGrid.transform )
		{
			UIEventListener.Get(childTransform.gameObject).onClick -= HandleOnClick;
		}
	}


	//--- Private Functions ---
	private void HandleOnClick( GameObject clickedObject )
	{
		if ( clickedObject == _markerButton )
		{
			Logging.InsertMarker();
		}
		else
		{
			UILabel clickedObjectLabel = clickedObject.GetComponentInChildren<UILabel>();

			// The path is rebuilt from the label: a button labelled Name loads kSubmenuPath +
			// "/Name".
			GameObject submenuPrefab = (GameObject) Resources.Load( kSubmenuPath + "/" + clickedObjectLabel.text );
			OverlayPage submenu = (GameObject.Instantiate(submenuPrefab) as GameObject).GetComponent<OverlayPage>();
			ParentOverlay.PushPage( submenu );
		}
	}
}
