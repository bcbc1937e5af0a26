/*
 * Builds the recruit overlay page: one buy column for the unit, then one upgrade column per
 * upgradable inventory unit. All columns get the same width and are laid out centred in a row
 * under the page's anchor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TickShared;

public class RecruitPage : OverlayPage {
	private const string kPrefabPath = "UI/Overlays/UnitDetail/RecruitPage";
	private const float kColumnSpacing = 10.0f;
	private const int kMaxColumns = 3; // [Recruit unit with BP|QP, Upgrade from ___ with BP | QP, Upgrade from ___ with BP | QP]
	
	private static readonly float[] kColumnWidth = {368.0f, 368.0f, 240.0f};
	private static readonly float[] kMobileColumnWidth = {420.0f, 420.0f, 270.0f};
	
	public List<GameObject> Columns {
		get { return _columns; }
	}
	private List<GameObject> _columns;
	[SerializeField] private UIAnchor _uiAnchor;
	
	public static RecruitPage Create(ClientUnitStats unitStats) {
		GameObject prefab = Resources.Load(kPrefabPath) as GameObject;
		RecruitPage page = (Instantiate(prefab) as GameObject).GetComponent<RecruitPage>();
		page.Title = "RECRUIT " + unitStats.DisplayName.ToUpper();
		
		// Create all the columns.
		List<Unit> upgradableUnits = Recruitment.UpgradableUnits(unitStats.TickObjectName, ArmyManagementInventoryManager.Instance.RawUnits);
		
		// Calculate column widths based on how many columns there are.
		float columnWidth = UI.IsForMobile ? kMobileColumnWidth[2] : kColumnWidth[2];
		// Widths by column count: 1 or 2 columns use 368 (420 on mobile) and 3 columns use 240
		// (270 on mobile). More than kMaxColumns keep the third width.
		int totalPossibleColumns = upgradableUnits.Count+1;
		if(totalPossibleColumns > 0 && totalPossibleColumns <= kMaxColumns) {
			columnWidth = UI.IsForMobile ? kMobileColumnWidth[totalPossibleColumns-1] : kColumnWidth[totalPossibleColumns-1];
		}
		
		page._columns = new List<GameObject>();
		// The buy column is always first; upgrade columns follow in the order UpgradableUnits
		// returns.
		page._columns.Add(RecruitPageBuyColumn.Create(unitStats, columnWidth, page._uiAnchor.gameObject).gameObject);
		for(int i = 0; i < upgradableUnits.Count; ++i) {
			Unit unit = upgradableUnits[i];
			page._columns.Add(RecruitPageUpgradeColumn.Create(unit, unitStats, columnWidth, page._uiAnchor.gameObject).gameObject);
		}
		
		// Position columns and add them to the page.
		for(int i = 0; i < page._columns.Count; ++i) {
			// Centres the row on x = 0. For example, three 240-wide columns step 250 apart, giving
			// -250, 0 and 250.
			float position = (i + 0.5f - page._columns.Count/2f) * (columnWidth + kColumnSpacing);
			page._columns[i].transform.localPosition = new Vector3(position, 0f);
		}
		return page;
	}
}
