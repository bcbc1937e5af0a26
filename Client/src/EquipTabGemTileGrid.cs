/*
 * Runs the gem slot grid of the equip tab: fills it with icons for a unit's gems, finds slots by
 * point or by emptiness, and hides, locks or unlocks each slot from the unit's level. Awake
 * registers the static instance, and Start subscribes to inventory changes and refreshes locking
 * at once.
 */
using UnityEngine;
using TickApi;
using System.Collections.Generic;

public class EquipTabGemTileGrid : MonoBehaviour
{
	private static EquipTabGemTileGrid _instance;

	[SerializeField] private EquipTabGemTileGridSlot[] _slots = null;

	public EquipTabGemTileGridSlot[] Slots
	{
		get
		{
			return _slots;
		}
	}

	/// <summary>
	/// This is static and relies on Awake having set the instance. Slots are scanned in array
	/// order, so the lowest-index free slot wins.
	/// </summary>
	public static EquipTabGemTileGridSlot FirstEmptySlot()
	{
		foreach(EquipTabGemTileGridSlot slot in _instance._slots)
		{
			if (slot.GemIcon == null)
			{
				return slot;
			}
		}

		return null;
	}

	public EquipTabGemTileGridSlot SlotAtPosition(Vector2 position)
	{
		foreach (EquipTabGemTileGridSlot slot in _slots)
		{
			if (slot.CollisionCheck(position))
			{
				return slot;
			}
		}

		return null;
	}

	public void PopulateFromUnit(Unit unit)
	{
		List<TickApi.Gem> gems = GemData.GetGemsForUnit(unit);

		// The loop stops at the shorter of the two lists, so gems beyond the slot count get no
		// icon.
		for (int i = 0; i < _slots.Length && i < gems.Count; i++)
		{
			EquipTabGemIcon icon = EquipTabGemIcon.Create(gems[i], EquipTab.DraggingPanel.gameObject);

			icon.PlaceInSlot(_slots[i], true, false);
		}

		UpdateLocking(unit);
	}

	public void UnhighlightAll()
	{
		foreach (EquipTabGemTileGridSlot slot in _slots)
		{
			slot.Unhighlight();
		}
	}

	protected virtual void Awake()
	{
		_instance = this;
	}

	protected virtual void Start()
	{
		ArmyManagement.InventoryChanged += HandleInventoryChanged;

		HandleInventoryChanged();
	}

	protected virtual void OnDestroy()
	{
		ArmyManagement.InventoryChanged -= HandleInventoryChanged;
	}

	private void HandleInventoryChanged()
	{
		UpdateLocking(EquipTab.Unit);
	}

	private void UpdateLocking(Unit unit)
	{
		int unitTier = unit.ClientStats.Tier;
		List<int> unitSlotLevels = UnitLevelData.GemSlotLevelRequirements(unitTier);
		int unitLevel = UnitLevelData.CurrentLevelForXp(unitTier, (int)unit.ServerUnit.Xp);

		// With requirements [1,5,10], unit level 5 and four slots: slots 0 and 1 unlock, slot 2
		// locks showing 10, and slot 3 hides.
		for (int i = 0; i < _slots.Length; i++)
		{
			if (i >= unitSlotLevels.Count)
			{
				_slots[i].Hide();
			}
			else if (unitSlotLevels[i] > unitLevel)
			{
				_slots[i].Lock(unitSlotLevels[i]);
			}
			else
			{
				_slots[i].Unlock();
			}
		}
	}
}
