/*
 * Holds the absolute layout index that InventoryPanel assigns and reads when reordering; clicking
 * the slot logs a store analytics event and opens the store's "all_champs" tab.
 */
using UnityEngine;
using System.Collections.Generic;

public class InventorySlot : MonoBehaviour {
  public int InventoryIndex;

  void OnClick() {
    Dictionary<string, object> analyticsParameters = new Dictionary<string, object>();
    analyticsParameters ["click_from"] = "inventory slot";
    Analytics.SendEvent ("Store", analyticsParameters);

    StorePanel.ChangeSelectedTab("all_champs");
    LobbyTopBar.TransitionToPage(ArmyManagementPageControl.Page.Store);
  }
}
