using System.Collections.Generic;
using ProtoBuf;

namespace TickShared
{
	/// <summary>
	/// The stats the client shows and plays its units, abilities and effects with; shipped as the
	/// ClientStats resource and sent by the server as a config, both in this message's wire form.
	/// </summary>
	[ProtoContract]
	public class ClientStats : ProtoMessage<ClientStats>
	{
		[ProtoMember(1)] public List<ClientUnitStats> UnitStats = new List<ClientUnitStats>();
		[ProtoMember(2)] public List<ClientAbilityStats> AbilityStats = new List<ClientAbilityStats>();
		[ProtoMember(3)] public List<ClientEffectStats> EffectStats = new List<ClientEffectStats>();
	}

	/// <summary>
	/// BaseDefense holds the defense against the three damage components (x, y, z).
	/// </summary>
	[ProtoContract]
	public class ClientUnitStats : ProtoMessage<ClientUnitStats>
	{
		[ProtoMember(1)] public string TickObjectName;
		[ProtoMember(2)] public string DisplayName;
		[ProtoMember(3)] public string Description;
		[ProtoMember(4)] public string AssetId;
		[ProtoMember(5)] public string PrefabId;
		[ProtoMember(6)] public int Tier;
		[ProtoMember(7)] public List<UnitClassType> Classes = new List<UnitClassType>();
		[ProtoMember(8)] public float MaxHealth;
		[ProtoMember(9)] public float MaxEnergy;
		[ProtoMember(10)] public float InitialEnergy;
		[ProtoMember(11)] public float BaseSpeed;
		[ProtoMember(12)] public float BaseSpirit;
		[ProtoMember(13)] public SerialVector3 BaseDefense = new SerialVector3();
		[ProtoMember(14)] public List<ClientAbilityStats> Abilities = new List<ClientAbilityStats>();
	}

	/// <summary>
	/// Duration is in ticks; an effect with MaxCharges counts charges up or down (EffectChargesUp);
	/// EffectBias above zero is a buff, below zero a debuff.
	/// </summary>
	[ProtoContract]
	public class ClientEffectStats : ProtoMessage<ClientEffectStats>
	{
		[ProtoMember(1)] public string TickObjectName;
		[ProtoMember(2)] public string IconName;
		[ProtoMember(3)] public float Duration;
		[ProtoMember(4)] public int MaxCharges;
		[ProtoMember(5)] public bool EffectChargesUp;
		[ProtoMember(6)] public int MaxHealth;
		[ProtoMember(7)] public int EffectBias;
		[ProtoMember(8)] public bool Dispellable;
		[ProtoMember(9)] public bool Invulnerable;
		[ProtoMember(10)] public bool Impassable;
		[ProtoMember(11)] public bool IsPlant;
		[ProtoMember(12)] public bool IsToughTile;
		[ProtoMember(13)] public bool IsReserveTileEffect;
	}
}
