/*
 * Runs a team deathmatch on top of Game. When a non-pet unit dies, every other team gains a point,
 * the end-game flag is set, and, unless the respawn time is negative, a coroutine respawns the
 * unit. That coroutine queues a UnitWillRespawn update and keeps it in _ongoingRespawn until the
 * unit is spawned again, so ConstructSnapshot can resend it with the time still left. Victory
 * comes once any team's score reaches _killsToWin. A single winning team yields its player ids,
 * while a tie reports victory with null ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using TickShared;

namespace TickLogic
{
    public class DeathmatchGame : Game
    {
        public const int kDefaultKillsToWin = 8;
        public const float kDefaultRespawnTime = 5.0f;
        public const float kDefaultRespawningDuration = 4.0f;

#pragma warning disable 0618 // disable obsolute warning
        [Obsolete("Should not access the ongoing respawn list from outside of DeathmatchGame.")]
        public List<OutgoingGameUpdate> OngoingRespawn { get { return _ongoingRespawn; } }
#pragma warning restore 0618

        /// <summary>
        /// Pending respawn updates. Each is added when its respawn starts and removed just before
        /// the new unit spawns. The list also rejects a second respawn for the same player and unit
        /// index.
        /// </summary>
        List<OutgoingGameUpdate> _ongoingRespawn;

        protected float _respawnTime;
        protected int _killsToWin;

        /// <summary>
        /// killsToWin is unsigned, so it can't be negative. A value of zero turns off victory by
        /// kills, because CheckVictoryCondition only tests scores when _killsToWin &gt; 0. A
        /// negative respawnTime turns off respawning.
        /// </summary>
        public DeathmatchGame(uint killsToWin = kDefaultKillsToWin, float respawnTime = kDefaultRespawnTime)
        {
            _respawnTime = respawnTime;
            _killsToWin = (int)killsToWin;
            _ongoingRespawn = new List<OutgoingGameUpdate>();
        }

        protected override void HandleUnitHealthChanged(Unit unit, float delta, float newValue)
        {
            base.HandleUnitHealthChanged(unit, delta, newValue);

            // Pets neither give a point nor respawn.
            if (unit.IsDead && !unit.IsPet)
            {
                // go through teams and award the opposing team a kill    
                foreach (Team team in Teams)
                {
                    // Every team other than the dead unit's owner gets a point, so with three
                    // teams a single death raises two scores.
                    if (team.TeamId != unit.Player.TeamId)
                    {
                        team.AwardPoint();
                    }
                }

                _checkEndGame = true;

                // Only a negative _respawnTime skips the respawn. Zero still respawns, with no
                // wait.
                if (_respawnTime >= 0.0f)
                {
                    StartCoroutine(RespawnUnit(unit.PlayerId, unit.UnitIndex, unit.Name));
                }
            }
        }

        /// <summary>
        /// A negative respawnTime falls back to _respawnTime, and the respawn-effect phase is
        /// capped at that time. Example: 5 s respawn with the default 4 s phase waits 1 s, shows
        /// the effect on the tile for 4 s, then spawns. A 2 s respawn caps the phase to 2 s, so the
        /// first wait is 0.
        /// </summary>
        protected virtual IEnumerator RespawnUnit(int playerId, int unitIndex, string unitName, float respawnTime = -1.0f)
        {
            // Captured before any waiting so the dead unit's LimitedCastEffects can be handed to
            // the new unit.
            Unit previousUnit = GetUnit(playerId, unitIndex);

            float respawningDuration = kDefaultRespawningDuration;
            if (respawnTime < 0.0f)
            {
                respawnTime = _respawnTime;
            }

            if (respawningDuration > respawnTime)
            {
                respawningDuration = respawnTime;
            }

            Player player = GetPlayer(playerId);

            if (_ongoingRespawn.Exists(obj => obj.UnitWillRespawn != null && obj.UnitWillRespawn.PlayerId == playerId && obj.UnitWillRespawn.UnitId == unitIndex))
            {
                Logging.LogError(Logging.Category.Game, "ERROR: Attempting to Respawn a unit that is already respawning.");
                yield break;
            }

            // Queued and tracked before the first wait, so a snapshot taken during the delay still
            // announces the respawn.
            OutgoingGameUpdate update = QueueUnitWillRespawn(player.PlayerId, unitIndex, respawnTime);
            _ongoingRespawn.Add(update);

            yield return new WaitForSeconds(respawnTime - respawningDuration);

            // The tile is picked only after the first wait, when the respawn effect is about to be
            // shown on it.
            Tile respawnTile = Map.AvailableRespawnTile(player.PlayerSpawnIndex);

            {
                Effect respawningEffect = Effect.CreateInstance(this, null, null, SharedMap.kRespawnEffectName);
                respawningEffect.Apply(respawnTile);

                yield return new WaitForSeconds(respawningDuration);
            }

            // Removed before SpawnUnit, so a later snapshot won't announce a respawn for a unit
            // that is already back.
            _ongoingRespawn.Remove(update);

            respawnTile.ClearEffectsWithId(SharedMap.kRespawnEffectName);

            Unit newUnit = SpawnUnit(player, unitName, respawnTile.Position, player.GetUnitAttributes(unitIndex), unitIndex);

            // GetUnit may have found no unit, in which case nothing is carried over.
            if (previousUnit != null)
            {
                // carry over dropped effects that have not been picked up
                newUnit.LimitedCastEffects = previousUnit.LimitedCastEffects;
            }

            ApplyRespawnProtectionEffect(newUnit);
        }

        protected virtual void ApplyRespawnProtectionEffect(Unit unit)
        {
            Effect respawnProtection = Effect.CreateInstance(this, null, null, SharedMap.kRespawnProtectionEffectName);
            respawnProtection.Apply(unit.Tile);
        }

        protected OutgoingGameUpdate QueueUnitWillRespawn(int playerId, int unitId, float respawnTime = -1.0f)
        {
            UnitWillRespawn unitWillRespawn = new UnitWillRespawn();
            unitWillRespawn.PlayerId = playerId;
            unitWillRespawn.UnitId = unitId;
            // A negative respawnTime sends the mode's default instead.
            unitWillRespawn.RespawnTime = (respawnTime >= 0.0f) ? respawnTime : _respawnTime;

            OutgoingGameUpdate respawnUpdate = WrapOutputUpdate(OutgoingGameUpdate.Type.UnitWillRespawn, unitWillRespawn);
            QueueOutput(respawnUpdate);

            return respawnUpdate;
        }

        /// <summary>
        /// Rebases each pending respawn to the current time. Example: RespawnTime 5, GameTime 10,
        /// now 12 gives RespawnTime 3 and GameTime 12. The stored update is changed in place, so
        /// the next snapshot measures from 12. Entries whose time has run out are left out, and an
        /// error is logged once they are more than two update intervals overdue.
        /// </summary>
        public override List<OutgoingGameUpdate> ConstructSnapshot()
        {
            List<OutgoingGameUpdate> result = base.ConstructSnapshot();

            foreach (OutgoingGameUpdate update in _ongoingRespawn)
            {
                float secondsElapsed = ElapsedSeconds - update.GameTime;
                if (update.UnitWillRespawn.RespawnTime > secondsElapsed)
                {
                    update.UnitWillRespawn.RespawnTime -= secondsElapsed;
                    update.GameTime = ElapsedSeconds;
                    result.Add(update);
                }
                else if (update.UnitWillRespawn.RespawnTime < secondsElapsed - (2.0f / UpdatesPerSecond))
                {
                    Logging.LogError(Logging.Category.Game, "Expired respawn update did not get removed. UnitId: " + update.UnitWillRespawn.UnitId);
                }
            }

            return result;
        }

        protected override bool CheckVictoryCondition(out List<int> victorPlayerIds)
        {
            Team victorTeam = null;
            bool victoryAchieved = false;

            if (_killsToWin > 0)
            {
                // More than one team at or above the target counts as a victory with no single
                // winner.
                List<Team> victoriousTeams = Teams.FindAll(obj => (obj.TeamScore >= _killsToWin));
                victoryAchieved = victoriousTeams.Count > 0;

                if (victoriousTeams.Count == 1)
                {
                    victorTeam = victoriousTeams[0];
                }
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

        protected override Team CreateTeam(int teamId)
        {
            // The team's max score is the kill target.
            return new Team(this, teamId, 0, _killsToWin);
        }
    }
}
