/*
 * Works out a unit's chain of upgrades from the base unit, using the upgrade choices in
 * PricingUpgradeConf.
 */
using System.Collections.Generic;

public class Recruitment
{
  public static List<string> UpgradeTree(string unitName)
  {
    List<string> upgrades = new List<string>();

    List<string> allUnits = PricingUpgradeConf.AllUnits();
    // Walks backward, each time finding the unit that lists the current name as an upgrade choice.
    // The result goes from the root to the given unit. For example, if "a" upgrades to "b",
    // passing "b" gives ["a", "b"].
    while (unitName != null)
    {
      upgrades.Insert(0, unitName);
      unitName = allUnits.Find(obj => PricingUpgradeConf.UpgradeChoicesForUnit(obj).Contains(unitName));
    }

    return upgrades;
  }

  public static List<Unit> UpgradableUnits(string desiredUnitName, List<Unit> availableUnits)
  {
    List<string> upgrades = UpgradeTree(desiredUnitName);
    // The desired unit itself is dropped, leaving only its ancestors.
    upgrades.RemoveAt(upgrades.Count - 1);

    Unit[] workingUnits = new Unit[upgrades.Count];

    foreach (Unit unit in availableUnits)
    {
      int index = upgrades.FindIndex(unitName => unitName == unit.ClientStats.TickObjectName);
      if (index >= 0)
      {
        // Each ancestor level keeps one unit; a later match at the same level replaces an earlier
        // one. The result is in root-first order, with empty levels left out.
        workingUnits[index] = unit;
      }
    }

    List<Unit> result = new List<Unit>();
    foreach (Unit unit in workingUnits)
    {
      if (unit != null)
      {
        result.Add(unit);
      }
    }

    return result;
  }
}
