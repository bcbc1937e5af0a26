/*
 * Stores the condition and effect name lists of a conditional effect, and can flatten itself and
 * every effect it refers to into one list.
 */
using System.Collections.Generic;

using TickShared;

namespace TickLogic
{
public class ConditionalEffectStats : TileEffectStats
{
	public List<ConditionalClauseStats> ConditionalClauses;
	
	public ConditionalEffectStats()
	{
		
	}
	
	public override List<EffectStats> ListOfEffectStatsWithChildren()
	{
		List <EffectStats> stats = new List<EffectStats>();
		// The list starts with this effect; its children follow depth-first, in clause order.
		stats.Add (this);
		
		if (ConditionalClauses != null) {
			foreach (var clause in ConditionalClauses) {
				if (clause.Effects != null) {
					foreach (var name in clause.Effects) {
						
						// Skips only clauses that name this effect itself; a name repeated across
						// clauses is expanded and added again each time.
						if (name != TickObjectName) {
							// Each named effect is loaded from the database and expanded through
							// its own ListOfEffectStatsWithChildren.
							var effectStats = GameDatabase.Instance.SerializedDataWithName <EffectStats>(name);
							stats.AddRange(effectStats.ListOfEffectStatsWithChildren());
						}
					}
				}
			}
		}
		
		return stats;
	}
}

public class ConditionalClauseStats
{
	public string[] Conditions;
	public string[] Effects;
	
	public ConditionalClauseStats()
	{
	}
}
}
