/*
 * Edits the gem loadouts for one debug team. Three popups choose a gem type, a prefix attribute
 * and a suffix attribute, and the add and remove buttons push or pop a gem on the list of the last
 * unit in that team's preference unit array. Each change rebuilds a short string summary for the
 * ArmyCompositionLabel. GetGemsForUnits turns the six lists into shared gems for DebugUIManager.
 * Awake creates the six lists, so it has to run before any add, remove or conversion.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using TickVec = TickShared.Vector2i;

public class DebugUnitGems : MonoBehaviour {

	public int TeamNumber;

	[SerializeField] private GameObject _addButton;
	[SerializeField] private GameObject _removeButton;

	[SerializeField] private UIPopupList _gemType;
	[SerializeField] private UIPopupList _gemPrefix;
	[SerializeField] private UIPopupList _gemSuffix;

	[SerializeField] private ArmyCompositionLabel _label;

	private List<string> _rarities;

	private List<string> _prefixes;
	/// <summary>
	/// Kept parallel by index to _prefixes, so the position of a readable name in this list is the
	/// position of its raw id in the other.
	/// </summary>
	private List<string> _prefixesReadable;
	private List<string> _suffixes;
	private List<string> _suffixesReadable;

	// six lists of gems
	private List<TickApi.Gem>[] _gems;

	public List<TickShared.Gem>[] GetGemsForUnits()
	{
		// There are six slots, one per possible unit, which matches the length of _gems set in
		// Awake.
		List<TickShared.Gem>[] gems = new List<TickShared.Gem>[6];
		for (int i = 0; i < _gems.Length; i++)
		{
			List<TickApi.Gem> apiGems = _gems[i];
			List<TickShared.Gem> sharedGems = new List<TickShared.Gem>();
			// hacky way to convert from api to shared
			foreach (var g in apiGems)
			{
				sharedGems.Add(GemData.ConvertApiGemToSharedGem(g));
			}
			gems[i] = sharedGems;
		}
		return gems;
	}

	protected virtual void Awake()
	{
		_rarities = GemData.GemTypes;
		_gemType.items = _rarities;
		_gemType.selection = _rarities[0];
		
		_prefixes = GemData.GetGemAttributesOfCategory("prefix");
		// An id that does not parse becomes an empty string, and IndexOf on duplicate readable
		// names returns the first match.
		_prefixesReadable = _prefixes.ConvertAll(IndexToAttributeType);
		_gemPrefix.items = _prefixesReadable;
		_gemPrefix.selection = _prefixesReadable[0];

		_suffixes = GemData.GetGemAttributesOfCategory("suffix");
		_suffixesReadable = _suffixes.ConvertAll(IndexToAttributeType);
		_gemSuffix.items = _suffixesReadable;
		_gemSuffix.selection = _gemSuffix.items[0];

		// six lists of gems
		_gems = new List<TickApi.Gem>[6];
		for (int i = 0; i < 6; i++)
		{
			_gems[i] = new List<TickApi.Gem>();
		}
	}

	protected virtual void Start() {
		UIEventListener.Get(_addButton).onClick += HandleAddGem;
		UIEventListener.Get(_removeButton).onClick += HandleRemoveGem;

		// TeamNumber 0 follows player 1's units and 1 follows player 2's; any other value
		// subscribes to neither.
		if (TeamNumber == 0)
		{
			Preferences.Player1DebugUnitsChanged += HandleUnitsChanged;
		}
		else if (TeamNumber == 1)
		{
			Preferences.Player2DebugUnitsChanged += HandleUnitsChanged;
		}
	}
	
	protected virtual void OnDestroy() {
		UIEventListener.Get(_addButton).onClick -= HandleAddGem;
		UIEventListener.Get(_removeButton).onClick -= HandleRemoveGem;

		if (TeamNumber == 0)
		{
			Preferences.Player1DebugUnitsChanged -= HandleUnitsChanged;
		}
		else if (TeamNumber == 1)
		{
			Preferences.Player2DebugUnitsChanged -= HandleUnitsChanged;
		}
	}

	/// <summary>
	/// Parses a decimal id and returns the UnitAttributeType name; a value with no named member
	/// comes back as its number, and a parse failure returns an empty string.
	/// </summary>
	private string IndexToAttributeType(string index)
	{
		try
		{
			TickShared.UnitAttribute.UnitAttributeType att = (TickShared.UnitAttribute.UnitAttributeType)uint.Parse(index);
			return att.ToString();
		}
		catch
		{
			return string.Empty;
		}
	}

	private void HandleAddGem(GameObject clickedObject) {
		TickApi.Gem newGem = new TickApi.Gem();
		newGem.Type = _gemType.selection;
		newGem.AttributeIds = new List<uint>();
		// Maps the readable selection back to its raw id string through the shared index.
		int index = _prefixesReadable.IndexOf(_gemPrefix.selection);
		newGem.AttributeIds.Add(uint.Parse(_prefixes[index]));
		index = _suffixesReadable.IndexOf(_gemSuffix.selection);
		newGem.AttributeIds.Add(uint.Parse(_suffixes[index]));

		// add to the last unit thats in the party
		string[] units = TeamNumber == 0 ? Preferences.DebugPlayer1Units : Preferences.DebugPlayer2Units;
		_gems[units.Length - 1].Add(newGem);

		SendGemList();
	}

	private void HandleRemoveGem(GameObject clickedObject) {
		string[] units = TeamNumber == 0 ? Preferences.DebugPlayer1Units : Preferences.DebugPlayer2Units;
		List<TickApi.Gem> gemList = _gems[units.Length - 1];
		if( gemList.Count > 0)
			gemList.RemoveAt(gemList.Count - 1);

		SendGemList();
	}

	private void HandleUnitsChanged(string[] newUnits)
	{
		// clear out removed units
		for (int i = newUnits.Length; i < 6; i++) {
			if(_gems[i] != null)
				_gems[i].Clear();
		}

		SendGemList();
	}

	private void SendGemList() {
		List<string>[] gems = new List<string>[6];
		for (int i = 0; i < 6; i++) {
			List<TickApi.Gem> gemList = _gems[i];
			gems[i] = new List<string>();
			foreach (var g in gemList) {
				// Each gem becomes "-", then the first letter of its type, then its attribute ids
				// run together; a type "Blue" with ids 12 and 40 gives "-B1240".
				string gemstring = "-";
				gemstring += g.Type[0];
				foreach (var id in g.AttributeIds) {
					gemstring += id.ToString();
				}
				gems[i].Add(gemstring);
			}
		}

		_label.Gems = gems;
	}
}
