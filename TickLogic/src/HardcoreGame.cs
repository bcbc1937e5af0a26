/*
 * Runs a last-team-standing mode in which the shown code starts no respawns. Each death only sets
 * the end-game flag. Victory comes when fewer than two teams still have a living unit. One
 * surviving team yields its player ids. If no team survives, victory is still reported but with
 * null ids.
 */
using System;
using System.Collections.Generic;

using TickShared;

namespace TickLogic
{
    public class HardcoreGame : Game
    {
        public const int kDefaultKillsToWin = 10;
        public const float kDefaultRespawnTime = 15.0f;

        public HardcoreGame()
        {
        }

        protected override void HandleUnitHealthChanged(Unit unit, float delta, float newValue)
        {
            base.HandleUnitHealthChanged(unit, delta, newValue);
            
            if (unit.IsDead)
            {
                _checkEndGame = true;
            }
        }

        protected override bool CheckVictoryCondition(out List<int> victorPlayerIds)
        {
            Team victorTeam = null;
            bool victoryAchieved = false;

            List<Team> aliveTeams = Teams.FindAll(obj => obj.HasAliveUnit);
            // Zero surviving teams (all wiped out together) also counts as victory, but leaves
            // victorTeam null.
            victoryAchieved = aliveTeams.Count < 2;

            if (aliveTeams.Count == 1)
            {
                victorTeam = aliveTeams[0];
            }

            if (victorTeam != null)
            {
                victorPlayerIds = victorTeam.Players.ConvertAll(obj => obj.PlayerId);
            }
            else
            {
                victorPlayerIds = null;
            }

            return victoryAchieved;
        }
    }
}
