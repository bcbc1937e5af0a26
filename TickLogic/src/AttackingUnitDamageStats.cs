using UnityEngine;
using TickShared;

namespace TickLogic
{
    // convenience class to store data we need to know about an attacking unit at the time the attack was raised
    public class AttackingUnitDamageStats
    {
        public Vector3 DamageTupleModAbsolute = Vector3.zero;
        public Vector3 DamageTupleModNumeric = Vector3.zero;
        public float Health;
        public float DamageMultiplier = 1;
        public bool IgnoreDefense;
        public float OverallAttackDamageModRelative;

        /// <summary>
        /// Takes a snapshot so later changes to the attacker do not alter an attack already raised.
        /// With a null unit, the multiplier stays at 1 and the mods stay at zero.
        /// </summary>
        public AttackingUnitDamageStats(Unit unit)
        {
            if (unit != null)
            {
                DamageTupleModAbsolute = unit.DamageTupleModAbsolute;
                DamageTupleModNumeric = unit.DamageTupleModNumeric;
                Health = unit.Health;
                DamageMultiplier = unit.DamageMultiplier;
                OverallAttackDamageModRelative = unit.OverallAttackDamageModRelative;
                IgnoreDefense = unit.HasEffect(typeof (IgnoreDefenseEffect));
            }
        }
    }
}
