/*
 * Page whose sidebar of TabBar buttons switches between OverlayTab panes, which subclasses
 * register through AddSidebarTab under a key matching TabBar.Key. The first selection shows its
 * pane at once without fading; later selections fade every pane out and fade the chosen one in
 * after 0.25 seconds. Pressing a bar plays a press or release sound and shows its depressed
 * background unless it is already selected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OverlayTabPage : OverlayPage
{
	public const string kSfxPressed = "Audio/UI/sfx_ui_button_press";

	public const string kSfxReleased = "Audio/UI/sfx_ui_button_rel";

	protected Dictionary<string, OverlayTab> _overlayTabs;

	[SerializeField]
	protected TabBar[] _sidebarTabs;

	protected TabBar _selectedTab;

	public void SelectTab(int index)
	{
		// Indexes at or past the array length are ignored.
		if (index < _sidebarTabs.Length)
		{
			SelectTab(_sidebarTabs[index]);
		}
	}

	public virtual void SelectTab(TabBar tabBar)
	{
		bool hadSelectedTab = _selectedTab != null;
		if ((hadSelectedTab && !IsActive) || !(tabBar != null) || tabBar == _selectedTab)
		{
			return;
		}
		tabBar.Selected = true;
		if (_selectedTab != null)
		{
			_selectedTab.Selected = false;
		}
		_selectedTab = tabBar;
		if (hadSelectedTab)
		{
			// Cancels a pending StartFadeInTab from an earlier quick selection, so only the latest
			// tab fades in.
			StopAllCoroutines();
			foreach (string key in _overlayTabs.Keys)
			{
				OverlayTab overlayTab = _overlayTabs[key];
				overlayTab.IsActive = false;
				overlayTab.FadeOut();
			}
			// The new tab is also faded out above, but its 0.5-second DoFadeOut is still running
			// when FadeIn stops it at 0.25 seconds, so it is never deactivated.
			StartCoroutine(StartFadeInTab(tabBar.Key));
			return;
		}
		foreach (string key in _overlayTabs.Keys)
		{
			bool isSelected = key.Equals(_selectedTab.Key);
			OverlayTab overlayTab = _overlayTabs[key];
			overlayTab.IsActive = isSelected;
			overlayTab.gameObject.SetActive(isSelected);
		}
	}

	protected void AddSidebarTab(string key, OverlayTab tab)
	{
		// Dictionary.Add throws on a duplicate key, so each key can be registered only once.
		_overlayTabs.Add(key, tab);
		tab.ParentOverlayTabPage = this;
	}

	protected virtual void Awake()
	{
		_overlayTabs = new Dictionary<string, OverlayTab>();
	}

	protected virtual void Start()
	{
		TabBar[] sidebarTabs = _sidebarTabs;
		foreach (TabBar tabBar in sidebarTabs)
		{
			UIEventListener.Get(tabBar.gameObject).onClick += HandleItemClicked;
			UIEventListener.Get(tabBar.gameObject).onPress += HandleItemPressed;
		}
	}

	protected virtual void OnDestroy()
	{
		TabBar[] sidebarTabs = _sidebarTabs;
		foreach (TabBar tabBar in sidebarTabs)
		{
			UIEventListener.Get(tabBar.gameObject).onClick -= HandleItemClicked;
			UIEventListener.Get(tabBar.gameObject).onPress -= HandleItemPressed;
		}
	}

	private void FadeInTab(string tab)
	{
		if (_overlayTabs.ContainsKey(tab))
		{
			OverlayTab overlayTab = _overlayTabs[tab];
			overlayTab.IsActive = true;
			overlayTab.FadeIn();
		}
	}

	private IEnumerator StartFadeInTab(string tab)
	{
		yield return new WaitForSeconds(0.25f);
		FadeInTab(tab);
	}

	private void HandleItemClicked(GameObject clickedObject)
	{
		TabBar component = clickedObject.GetComponent<TabBar>();
		SelectTab(component);
	}

	private void HandleItemPressed(GameObject pressedObject, bool pressed)
	{
		TabBar component = pressedObject.GetComponent<TabBar>();
		if (component != null)
		{
			if (component != _selectedTab)
			{
				component.DepressedBackground.gameObject.SetActive(pressed);
			}
			AudioManager.PlaySound(pressed ? "Audio/UI/sfx_ui_button_press" : "Audio/UI/sfx_ui_button_rel");
		}
	}
}
