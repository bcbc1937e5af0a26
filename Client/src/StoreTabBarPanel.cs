/*
 * Builds and runs the store's row of category tabs. UpdateTabBar replaces all tabs with one per
 * category key and highlights the first. A click, or SelectTab by key, moves the highlight, sends
 * an analytics event and raises TabChanged with the new key. Presses show the depressed background
 * and play the press and release sounds. The QP button is a separate fixed tab that this class
 * only labels.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StoreTabBarPanel : MonoBehaviour
{
	public const string kPrefabPath = "UI/ArmyManagement/TabBar";
	public const string kSfxPressed = "Audio/UI/sfx_ui_button_press";
	public const string kSfxReleased = "Audio/UI/sfx_ui_button_rel";

	public TabBar QpButton;
	
	private List<UIButton> _items;
	
	[SerializeField]
	private UIGrid _grid;
	
	private TabBar _selectedTab;
	
	private List<TabBar> _storeTabs;

	[SerializeField]
	private AudioClip _pressSound;

	[SerializeField]
	private AudioClip _releaseSound;
	
	public delegate void SelectedTabChanged(string selected);
	public event SelectedTabChanged TabChanged;

	public void UpdateTabBar(List<string> tabs)
	{
		RemoveTabBars();
		
		if (tabs != null && tabs.Count > 0)
		{
			_storeTabs = tabs.ConvertAll((unitName) => {
                GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
                GameObject go = NGUITools.AddChild(_grid.gameObject, prefab);
				TabBar tb = go.GetComponent<TabBar>();
				tb.Format = unitName;
				tb.Key = unitName;
				
				// Listeners are added per tab here and removed in RemoveTabBars before each tab is
				// destroyed.
				UIEventListener.Get(tb.gameObject).onClick += HandleItemClicked;
				UIEventListener.Get(tb.gameObject).onPress += HandleItemPressed;
				
				return tb;
			});
			
			// Selecting the first tab here only changes its look; TabChanged is not raised, so
			// callers load the first category themselves.
			_selectedTab = _storeTabs[0];
			_selectedTab.Selected = true;
		}
		_grid.repositionNow = true;
	}
	
	public void SelectTab(string key)
	{
		if (_storeTabs != null)
		{
			foreach (TabBar tab in _storeTabs)
			{
				if (key.Equals(tab.Key))
				{
					// Goes through the click handler, so the already selected tab raises nothing,
					// and neither does a key that matches no tab.
					HandleItemClicked(tab.gameObject);
				}
			}
		}
	}
	
	protected virtual void Start()
	{
		QpButton.Format = "store_page_qp_tab";
	}
	
	protected virtual void OnDestroy()
	{	
		RemoveTabBars();
	}
	
	private void HandleItemClicked(GameObject clickedObject)
	{
		TabBar tab = clickedObject.GetComponent<TabBar>();
		// Ignoring the current tab keeps TabChanged from firing on repeat clicks.
		if (tab != null && tab != _selectedTab)
		{
			tab.Selected = true;
			_selectedTab.Selected = false;
			_selectedTab = tab;

			Analytics.SendEvent("Store: " + tab.Key);
			if (TabChanged != null)
			{
				TabChanged(tab.Key);
			}
		} 
	}
	
	private void HandleItemPressed(GameObject pressedObject, bool pressed)
	{
		TabBar tab = pressedObject.GetComponent<TabBar>();
		if (tab != null) 
		{
			if (tab != _selectedTab)
			{
				// The selected tab already shows the depressed background, so presses leave it
				// alone.
				tab.DepressedBackground.gameObject.SetActive(pressed);
			}
			AudioManager.PlaySound(pressed ? kSfxPressed : kSfxReleased);
		}
	}

	private void RemoveTabBars()
	{
		if (_storeTabs != null)
		{
			foreach (TabBar button in _storeTabs)
			{
				UIEventListener.Get(button.gameObject).onClick -= HandleItemClicked;
				UIEventListener.Get(button.gameObject).onPress -= HandleItemPressed;
			
				NGUITools.Destroy(button.gameObject);
			}
			_storeTabs = null;
		}
	}
}
