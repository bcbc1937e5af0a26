using System.Collections.Generic;
using ProtoBuf;

namespace TickShared
{
	/// <summary>
	/// Client-side view of an ability's stats; DamageType names the kind of damage shown for it.
	/// The logic names the three damage components Lightning, Fire and Toxic (Damage.DamageType
	/// Physical, Magical, Mechanical) and direct damage None; the client's spellings are aliases.
	/// </summary>
	[ProtoContract]
	public class ClientAbilityStats : ProtoMessage<ClientAbilityStats>
	{
		public enum DamageType
		{
			None, Healing, Lightning, Fire, Toxic,
			ABSOLUTE = None, HEALING = Healing, PHYSICAL = Lightning, MAGICAL = Fire, TECH = Toxic,
			Physical = Lightning, Magic = Fire, Ranged = Toxic
		}

		[ProtoMember(1)] public string TickObjectName;
		[ProtoMember(2)] public string AbilityName;
		[ProtoMember(3)] public string IconName;
		[ProtoMember(4)] public string AbilityTooltip;
		[ProtoMember(5)] public AbilityTargetResolution TargetResolution = new AbilityTargetResolution();
		[ProtoMember(6)] public float EnergyCost;
		[ProtoMember(7)] public float StartedDuration;
		[ProtoMember(8)] public int DamageAmount;
		[ProtoMember(9)] public DamageType DamageCategory;
		[ProtoMember(10)] public List<ClientEffectStats> EffectStats = new List<ClientEffectStats>();
	}
}
