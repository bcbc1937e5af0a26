/*
 * Debug overlay page that builds one toggle button per logging category, plus All On and All Off
 * buttons, in a grid, and routes every click through one handler that enables, disables or toggles
 * categories. Category buttons are stored in creation order, so a button's list index equals its
 * category's integer value. Update relies on that to relabel each button green or red every frame.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class DebugLoggingMenu : OverlayPage
{
	[SerializeField] private UIGrid _buttonGrid;

	//--- Private Members ---
	private List<GameObject> _buttons;
	private GameObject _allOnButton;
	private GameObject _allOffButton;


	//--- Overridable Functions ---
	protected virtual void Awake()
	{
		_buttons = new List<GameObject>();
	}

	protected virtual void Start()
	{
		// Casting the loop index to a category relies on category values running from 0 to
		// NumCategories - 1.
		for ( int i = 0; i < Logging.NumCategories; ++i )
		{
			Logging.Category category = (Logging.Category) i;

			GameObject button = GenericUi.CreateButton( _buttonGrid.gameObject, category.ToString(), 240f, 50f );
			_buttons.Add( button );
			UIEventListener.Get(button).onClick += HandleOnClick;
		}

		_allOnButton = GenericUi.CreateButton( _buttonGrid.gameObject, "All On", 240f, 50f );
		UIEventListener.Get(_allOnButton).onClick += HandleOnClick;

		_allOffButton = GenericUi.CreateButton( _buttonGrid.gameObject, "All Off", 240f, 50f );
		UIEventListener.Get(_allOffButton).onClick += HandleOnClick;
	}

	protected virtual void Update()
	{
		// Only the category buttons are in _buttons, so All On and All Off keep their creation
		// labels.
		for ( int i = 0; i < _buttons.Count; ++i )
		{
			UILabel buttonLabel = _buttons[i].GetComponentInChildren<UILabel>();
			Logging.Category category = (Logging.Category) i;
			if (Logging.IsCategoryEnabled(category) )
			{
				buttonLabel.text = category.ToString() + ": Enabled";
				buttonLabel.color = Color.green;
			}
			else
			{
				buttonLabel.text = category.ToString() + ": Disabled";
				buttonLabel.color = Color.red;
			}
		}
	}

	protected virtual void OnDestroy()
	{
		// Walks every child of the grid, so the category buttons and both All buttons are all
		// unsubscribed.
		foreach( Transform childTransform in _buttonGrid.transform )
		{
			UIEventListener.Get(childTransform.gameObject).onClick -= HandleOnClick;
		}
	}

	private void HandleOnClick( GameObject clickedObject )
	{
		if ( clickedObject == _allOnButton )
		{
			// Uses the enum's declared values rather than NumCategories, so every defined category
			// is switched.
			foreach ( Logging.Category category in Enum.GetValues( typeof(Logging.Category) ))
			{
				Logging.EnableCategory( category, true );
			}
		}
		else if ( clickedObject == _allOffButton )
		{
			foreach ( Logging.Category category in Enum.GetValues( typeof(Logging.Category) ))
			{
				Logging.EnableCategory( category, false );
			}
		}
		else
		{
			// Any other clicked object is looked up in _buttons and its index is cast back to a
			// category. For example, the third button (index 2) toggles category 2.
			int index = _buttons.IndexOf( clickedObject );
			Logging.Category clickedCategory = (Logging.Category) index;
			
			Logging.ToggleCategory( clickedCategory );
		}
	}
}
