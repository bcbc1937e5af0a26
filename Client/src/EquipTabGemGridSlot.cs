/*
 * Creates a grid slot from the screen-specific prefab path as a child of the given parent object.
 */
using UnityEngine;

public class EquipTabGemGridSlot : EquipTabGemSlot
{
	private const string kPrefabPath = "UI/Overlays/UnitDetail/EquipTabGemGridSlot";
	
	public static new EquipTabGemGridSlot Create(GameObject parent)
	{
		GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		EquipTabGemGridSlot slot = NGUITools.AddChild(parent, prefab).GetComponent<EquipTabGemGridSlot>();
		return slot;
	}
}
