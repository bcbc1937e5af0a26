/*
 * Holds one unit type's serialized base values, which Unit reads for its starting health and
 * energy, base defense, speed and spirit, pet flag, damage multiplier and the ability names it
 * instantiates in Awake.
 */
using UnityEngine;
using JsonFx.Json;
using TickShared;

namespace TickLogic
{
    public class UnitStats : SerializedData
    {
        public string PrefabId;
        public string AssetId;
        public string DisplayName = string.Empty;
        public string Description = string.Empty;
        public string[] TipDescriptions = new string[0];
        public UnitRaceType Race;
        public int Tier;
        public bool IsPet;
        public UnitClassType[] Classes = new UnitClassType[0];
        public float MaxHealth;
        public float InitialEnergy;
        public float MaxEnergy;
        public float BaseSpeed;
        public float BaseSpirit;
        public Vector3 BaseDefense;
        public string[] Abilities;
        public float DamageMultiplier;
    }
}
