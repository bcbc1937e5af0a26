/*
 * Tracks each player in a match and groups players into scored teams. Player wraps the shared
 * player data with team, spawn index, connection and load state, and its live units. AddUnit
 * subscribes to each unit's ability execution, so energy costs add up per player and per unit
 * index, and ConstructPlayerResponse reports them. Team holds its players and score. It queues a
 * TeamScored update through the game when it is created and on every score change, and its
 * snapshot resends the current score.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TickShared;

namespace TickLogic
{
    public class Player
    {
        private TickShared.Player _player;
        private int _teamId;
        private int _playerSpawnIndex;
        private int _energySpent;
        public float LoadProgress;
        public bool DrawRequested = false;
        public bool BlockDrawRequest = false;
        public float RemainingLoadSeconds;
        public float RemainingReconnectSeconds;
        public int RemainingReconnectAttempts;
        /// <summary>
        /// Energy spent per unit index. A key is created the first time AddUnit sees that index and
        /// is never reset, so a respawned unit keeps adding to the same total.
        /// </summary>
        private Dictionary<int, int> _unitEnergySpent;
        public AiCommander AiCommander;
        /// <summary>
        /// Highest unit index passed to AddUnit so far.
        /// </summary>
        public int UnitSpawnIndex = 0;

        private List<Unit> _units;

        /// <summary>
        /// Counts as present only while connected and fully loaded, that is, LoadProgress at 1 or
        /// more.
        /// </summary>
        public bool IsPresent { get { return IsConnected && LoadProgress >= 1.0f; } }
        public List<Unit> Units { get { return _units; } }
        public List<StartingUnit> StartingUnits { get { return _player.Units; } }
        public int PlayerId { get { return _player.Id; } }
        public string Name { get { return _player.Name; } }
        public int TeamId { get { return _teamId; } }
        public int PlayerSpawnIndex { get { return _playerSpawnIndex; } }

        public bool HasAliveUnit { get { return _units.Exists(obj => !obj.IsDead); } }
        public List<Unit> AliveUnits { get { return _units.FindAll(obj => !obj.IsDead); } }
        public bool IsConnected = true;

        public int EnergySpent { get { return _energySpent; } }

        public Player(Game game, TickShared.Player player, int teamId, int playerSpawnIndex)
        {
            _player = player;
            _teamId = teamId;
            _playerSpawnIndex = playerSpawnIndex;
            _units = new List<Unit>();
            _unitEnergySpent = new Dictionary<int, int>();
            _energySpent = 0;
            // Reconnect and load budgets start from the global config for every new player.
            RemainingReconnectAttempts = GameDatabase.Instance.GlobalConfig.MaxReconnectAttempts;
            RemainingReconnectSeconds = GameDatabase.Instance.GlobalConfig.MaxReconnectSeconds;
            RemainingLoadSeconds = GameDatabase.Instance.GlobalConfig.MaxLoadSeconds;
            DrawRequested = false;
            BlockDrawRequest = false;
        }

        public Unit GetUnit(int unitId)
        {
            // Matches on UnitIndex, not list position, and returns null when no unit has that
            // index.
            return Units.Find(obj => obj.UnitIndex == unitId);
        }

        public void AddUnit(Unit unit, int unitIndex)
        {
            // Insert needs unitIndex no greater than _units.Count, otherwise List.Insert throws.
            // List position and UnitIndex can therefore drift apart, which is why GetUnit searches
            // by index.
            _units.Insert(unitIndex, unit);
            UnitSpawnIndex = Mathf.Max(unitIndex, UnitSpawnIndex);
            unit.UnitAbilityExecutionStarted += HandleAbilityExecutionStarted;
            if (!_unitEnergySpent.ContainsKey(unitIndex))
            {
                _unitEnergySpent[unitIndex] = 0;
            }
        }

        /// <summary>
        /// Combines the starting unit's own attributes with every gem's attributes, skipping null
        /// lists. An index past the starting units yields an empty list.
        /// </summary>
        public List<UnitAttribute> GetUnitAttributes(int unitId)
        {
            List<UnitAttribute> attributes = new List<UnitAttribute>();

            // In certian specific cases this can be outdated
            // - When the player disconnects before selecting a new unit when returning it to the pool
            // - When reloading a save game before selecting new units/gems
            if (unitId < _player.Units.Count)
            {
                StartingUnit startingUnit = _player.Units[unitId];

                if (startingUnit.Attributes != null)
                {
                    attributes.AddRange(startingUnit.Attributes);
                }

                if (startingUnit.Gems != null)
                {
                    foreach (var gem in startingUnit.Gems)
                    {
                        if (gem.Attributes != null)
                        {
                            attributes.AddRange(gem.Attributes);
                        }
                    }
                }
            }

            return attributes;
        }

        public PlayerResponse ConstructPlayerResponse()
        {
            PlayerResponse playerResponse = new PlayerResponse();
            playerResponse.Id = PlayerId;
            playerResponse.EnergySpent = EnergySpent;

            playerResponse.Units = new List<UnitResponse>();
            // One entry per unit index ever added, including indices whose units are now dead.
            foreach (int unitId in _unitEnergySpent.Keys)
            {
                UnitResponse unitResponse = new UnitResponse();
                unitResponse.UnitIndex = unitId;
                unitResponse.EnergySpent = _unitEnergySpent[unitId];

                playerResponse.Units.Add(unitResponse);
            }

            return playerResponse;
        }

        private void HandleAbilityExecutionStarted(Unit unit, Ability ability)
        {
            if (ability != null && ability.Stats != null)
            {
                // The player total counts every ability with stats. The per-unit total only counts
                // those whose index was registered by AddUnit.
                _energySpent += ability.Stats.EnergyCost;
                if (_unitEnergySpent.ContainsKey(unit.UnitIndex))
                {
                    _unitEnergySpent[unit.UnitIndex] += ability.Stats.EnergyCost;
                }
            }
        }
    }

    public class Team : ISnapshotProvider
    {
        private Game _game;

        private int _teamId;
        private int _teamScore;
        private int _maxScore;
        private List<Player> _players;

        public int TeamId { get { return _teamId; } }
        public List<Player> Players { get { return _players; } }

        public bool HasAliveUnit { get { return _players.Exists(obj => obj.HasAliveUnit); } }
        public int TeamScore { get { return _teamScore; } }

        /// <summary>
        /// Builds a new flattened list on each call, so changes to it don't reach the players.
        /// </summary>
        public List<Unit> Units
        {
            get
            {
                List<Unit> result = new List<Unit>();
                _players.ForEach(obj => result.AddRange(obj.Units));
                return result;
            }
        }

        /// <summary>
        /// The constructor already queues a TeamScored update, so each created team sends its
        /// starting score.
        /// </summary>
        public Team(Game game, int teamId, int initialScore = 0, int maxScore = 10)
        {
            _game = game;
            _teamId = teamId;
            _players = new List<Player>();

            _teamScore = initialScore;
            _maxScore = maxScore;

            QueueTeamScored();
        }

        public void AwardPoint()
        {
            _teamScore += 1;

            QueueTeamScored();
        }

        /// <summary>
        /// There is no lower bound, so the score can go below zero.
        /// </summary>
        public void DecrementPoint()
        {
            _teamScore--;
            QueueTeamScored();
        }

        private void QueueTeamScored()
        {
            TeamScored teamScored = new TeamScored();
            teamScored.TeamId = _teamId;
            teamScored.TeamScore = _teamScore;
            teamScored.MaxScore = _maxScore;
            _game.QueueOutput(_game.WrapOutputUpdate(OutgoingGameUpdate.Type.TeamScored, teamScored));
        }

        /// <summary>
        /// A snapshot holds a single TeamScored update with the current score and max score.
        /// </summary>
        public List<OutgoingGameUpdate> ConstructSnapshot()
        {
            List<OutgoingGameUpdate> result = new List<OutgoingGameUpdate>();

            TeamScored teamScored = new TeamScored();
            teamScored.TeamId = _teamId;
            teamScored.TeamScore = _teamScore;
            teamScored.MaxScore = _maxScore;
            result.Add(_game.WrapOutputUpdate(OutgoingGameUpdate.Type.TeamScored, teamScored));

            return result;
        }

        public TeamResponse ConstructTeamResponse()
        {
            TeamResponse teamResponse = new TeamResponse();

            teamResponse.Players = new List<PlayerResponse>();
            foreach (Player player in _players)
            {
                teamResponse.Players.Add(player.ConstructPlayerResponse());
            }

            return teamResponse;
        }
    }
}
