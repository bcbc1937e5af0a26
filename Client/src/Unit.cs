/*
 * A client-side wrapper pairing a server unit record with its client stats, plus helpers that
 * build localization keys and formatted stat text. When given a Unit instance, GetFormattedStats
 * combines base stats with level and gem bonuses. The static overload passes null and shows base
 * stats only. Equality and hashing use Index alone.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using TickApi;
using TickShared;

public class Unit
{
    public event UnitDelegate UnitDeleted;
    public event UnitDelegate UnitUpdated;

    public int Index;
    public TickApi.Unit ServerUnit;
    public ClientUnitStats ClientStats;

    public void RaiseUnitDeleted()
    {
        if (UnitDeleted != null)
        {
            UnitDeleted(this);
        }
    }

    public void RaiseUnitUpdated()
    {
        if (UnitUpdated != null)
        {
            UnitUpdated(this);
        }
    }

    /// <summary>
    /// ClientStats is looked up by the server unit's id; the name overload leaves ServerUnit and
    /// Index unset.
    /// </summary>
    public static Unit CreateUnit(TickApi.Unit serverUnit)
    {
        return new Unit()
        {
            ServerUnit = serverUnit,
            ClientStats = ResourceManager.GetClientUnitStats(serverUnit.UnitId)
        };
    }

    public static Unit CreateUnit(string unitName)
    {
        return new Unit()
        {
            ClientStats = ResourceManager.GetClientUnitStats(unitName)
        };
    }

    /// <summary>
    /// Builds a localization key, preferring AssetId over TickObjectName: a unit named "Archer"
    /// with no asset id gives "Archer_name". Null stats give an empty string.
    /// </summary>
    public static string GetDisplayName(ClientUnitStats unitStats)
    {
        string key = string.Empty;
        if (unitStats != null)
        {
            key = (unitStats.AssetId != null ? unitStats.AssetId : unitStats.TickObjectName) + "_name";
        }
        return key;
    }

    /// <summary>
    /// Uses only the first class, lower-cased, as a key suffix; a unit with no classes gets an
    /// empty string.
    /// </summary>
    public static string GetClassStats(ClientUnitStats unitStats)
    {
        return unitStats.Classes.Count > 0 ?
            "unit_class_" + unitStats.Classes[0].ToString().ToLower() : string.Empty;
    }

    public static LanguageFormat GetFormattedStats(ClientUnitStats unitStats)
    {
        return GetFormattedStats(null, unitStats);
    }

    public LanguageFormat GetFormattedStats()
    {
        return GetFormattedStats(this, ClientStats);
    }

    public override string ToString()
    {
        return GetDisplayName(ClientStats);
    }

    /// <summary>
    /// Two distinct Unit objects with the same Index are equal, whatever their stats.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == this) return true;

        Unit otherUnit = obj as Unit;
        if (otherUnit != null)
        {
            return otherUnit.Index == Index;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return Index;
    }

    /// <summary>
    /// The bonus lookup is keyed by the attribute type's numeric value written as a string.
    /// </summary>
    public float LevelBonusForStat(UnitAttribute.UnitAttributeType attributeType)
    {
        string statIndex = ((int)attributeType).ToString();
        return UnitLevelData.AttributeBonusForUnit(this, statIndex);
    }

    /// <summary>
    /// Sums the modifiers of every matching attribute across all of the unit's gems.
    /// </summary>
    public float GemBonusForStat(UnitAttribute.UnitAttributeType attributeType)
    {
        float gemBoost = 0;
        foreach (TickApi.Gem apiGem in GemData.GetGemsForUnit(this))
        {
            TickShared.Gem gem = GemData.ConvertApiGemToSharedGem(apiGem);
            foreach (UnitAttribute attribute in gem.Attributes)
            {
                if (attribute.Id == attributeType)
                {
                    gemBoost += attribute.Modifier;
                }
            }
        }
        return gemBoost;
    }

    /// <summary>
    /// Colour markup opened here and closed by "[-]" in the format strings.
    /// </summary>
    private const string kBonusColor = "[83ff4d]";

    /// <summary>
    /// Produces seven newline-separated values: health, spirit, initial energy, first ability range
    /// and three defenses. Level bonuses for health and spirit are fractions of the base: base
    /// health 100 with a 0.15 bonus shows 100 + ceil(15) = 115, while spirit is not rounded. Gem
    /// bonuses appear as a separate coloured "+n" suffix only when non-zero.
    /// </summary>
    private static LanguageFormat GetFormattedStats(Unit unit, ClientUnitStats stats)
    {
        string result = "{0}\n{1}\n{2}\n{3}\n{4}\n{5}\n{6}";
        var args = new List<object>();

        float maxHealth = stats.MaxHealth;
        float maxHealthGemBonus = 0f;
        string maxHealthFormat = "{0}";
        if (unit != null)
        {
            maxHealth += Mathf.Ceil(unit.LevelBonusForStat(UnitAttribute.UnitAttributeType.MaxHealthBase) * stats.MaxHealth);
            maxHealthGemBonus = unit.GemBonusForStat(UnitAttribute.UnitAttributeType.MaxHealthBase);
            if (maxHealthGemBonus != 0)
            {
                maxHealthFormat += kBonusColor + "+{1}[-]";
            }
        }
        args.Add(new LanguageFormat(maxHealthFormat, maxHealth, maxHealthGemBonus));

        float spirit = stats.BaseSpirit;
        float spiritGemBonus = 0f;
        string spiritFormat = "{0}";
        if (unit != null)
        {
            spirit += unit.LevelBonusForStat(UnitAttribute.UnitAttributeType.Spirit) * stats.BaseSpirit;
            spiritGemBonus = unit.GemBonusForStat(UnitAttribute.UnitAttributeType.Spirit);
            if (spiritGemBonus != 0)
            {
                spiritFormat += kBonusColor + "+{1}[-]";
            }
        }
        args.Add(new LanguageFormat(spiritFormat, spirit, spiritGemBonus));

        args.Add(stats.InitialEnergy);
        // Requires at least one ability.
        args.Add(stats.Abilities[0].TargetResolution.Range); // Range

        args.Add(GetDefenseString(stats.BaseDefense.X, UnitAttribute.UnitAttributeType.DefenseNormal, unit));
        args.Add(GetDefenseString(stats.BaseDefense.Y, UnitAttribute.UnitAttributeType.DefenseSpecial, unit));
        args.Add(GetDefenseString(stats.BaseDefense.Z, UnitAttribute.UnitAttributeType.DefenseAbility, unit));

        return new LanguageFormat(result, args.ToArray());
    }

    /// <summary>
    /// Unlike health and spirit, defense level bonuses are flat amounts added together with the
    /// DefenseAll bonus, so a base of 5 with bonuses 1 and 2 shows 8.
    /// </summary>
    private static LanguageFormat GetDefenseString(float baseValue, UnitAttribute.UnitAttributeType attributeType, Unit unit)
    {
        string format = "{0}";
        float gemBonus = 0f;
        if (unit != null)
        {
            baseValue +=
                unit.LevelBonusForStat(attributeType) +
                unit.LevelBonusForStat(UnitAttribute.UnitAttributeType.DefenseAll);
            gemBonus =
                unit.GemBonusForStat(attributeType) +
                unit.GemBonusForStat(UnitAttribute.UnitAttributeType.DefenseAll);
            if (gemBonus != 0)
            {
                format += kBonusColor + "+{1}[-]";
            }
        }
        return new LanguageFormat(format, baseValue, gemBonus);
    }

    public delegate void UnitDelegate(Unit unit);
}
