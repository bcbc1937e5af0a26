/*
 * Carries an ability's targeting rules to the client as a protobuf message: which kinds of target
 * are allowed, which effects the target must or must not have, and the range and formation checks
 * to run.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace TickShared
{
	/// <summary>
	/// Wire form of Targetability; the enums keep Targetability's order (converted by number).
	/// </summary>
	[ProtoContract]
	public class AbilityTargetResolution : ProtoMessage<AbilityTargetResolution>
	{
		/// <summary>
		/// The numbers come from member position (Unit 0, Tile 1; Diamond 0 to Fissure 4), so
		/// inserting or reordering a member would pair the numbers with different Targetability
		/// values.
		/// </summary>
		public enum TargetType { Unit, Tile }
		public enum TargetFormation { Diamond, Line, Box, Pathing, Fissure }
		public enum PathingDelegate { None, Movement, Scurry, Teleport, Charge, Passable }

		/// <summary>
		/// Each ProtoMember number is the field's wire tag, so renumbering one stops older messages
		/// from filling it.
		/// </summary>
		[ProtoMember(1)] public bool CanTargetEmptyTile;
		[ProtoMember(2)] public bool CanTargetEnemyUnit;
		[ProtoMember(3)] public bool CanTargetSelf;
		[ProtoMember(4)] public bool CanTargetPlayerUnit;
		[ProtoMember(5)] public bool CanTargetAlliedUnit;
		[ProtoMember(6)] public bool CanTargetMaxHealth;
		[ProtoMember(7)] public bool CanTargetMaxEnergy;
		[ProtoMember(8)] public bool AppliesDamageEffect;
		[ProtoMember(9)] public List<string> MustTargetEffects = new List<string>();
		[ProtoMember(10)] public List<string> NonTargetableEffects = new List<string>();
		[ProtoMember(11)] public bool CanBeMaxHealth;
		[ProtoMember(12)] public TargetType ThisTargetType;
		[ProtoMember(13)] public TargetFormation ThisTargetFormation;
		[ProtoMember(14)] public PathingDelegate ThisPathingDelegate;
		[ProtoMember(15)] public int Range;
		[ProtoMember(16)] public bool UseElevationRangeEffect;
		[ProtoMember(17)] public bool UseLineUnitBlockEffect;
		[ProtoMember(18)] public float MinTargetEnergy;
		[ProtoMember(19)] public float MinTargetHeatlh;
		[ProtoMember(20)] public uint MinRange;
		[ProtoMember(21)] public bool MustTargetDispellableEffect;
	}
}
