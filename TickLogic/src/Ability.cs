using System;
using System.Collections;
using System.Collections.Generic;

using TickShared;

namespace TickLogic
{
	/// <summary>
	/// The primary unit of gameplay for move, attack, and other non-passive actions.
	/// The ability uses the concept of a coroutine to perform a series of tasks and
	/// effects.
	/// 
	/// Targeting rules are extensible via AbilityStats.Targetability.
	/// 
	/// Example: Move, Basic Attack, Big Fireball
	/// 
	/// To implement a new ability, implement an Ability class that adds functionality
	/// or a new Effect that is applied when the ability is evaluated.  Abilities have
	/// various callbacks and statuses that can be evaluated on each ability.
	/// </summary>
	public abstract class Ability : TickObject
    {
		/// <summary>
		/// The lifecycle runs Ready, Animating, Started, Finished and back to Ready. Each change is
		/// processed at once by ChangeStatus.
		/// </summary>
		public enum AbilityStatus
		{ 
			Ready, 
			Animating, 
			Started, 
			Finished 
		};

		/// <summary>
		/// The stats used to define an Ability.
		/// </summary>
	    public AbilityStats Stats;
	    
        /// <summary>
        /// The Ability Index.
        /// </summary>
        public int AbilityIndex;
		
		/// <summary>
		/// Occurs when ability finished applying it's effects
		/// </summary>
		public delegate void FinishAbilityDelegate(Ability ability);
		public event FinishAbilityDelegate AbilityFinished
		{
			add { _finishAbilityInvoker += value; }
			remove { _finishAbilityInvoker -= value; }
		}
		
		public abstract List<Pair<Tile, EffectStats>> DescendantEffectsToApply(Tile sourceTile, Tile targetTile);

		protected abstract void ExecuteStarted();
		
		/// <summary>
		/// Gets the target unit for the ability.  May be null.
		/// </summary>
		public Unit TargetUnit
		{
			get { return _targetUnit; }
		}
		
		/// <summary>
		/// Gets the current command that was received from the client.
		/// </summary>
		public AbilityUsed CurrentCommand
		{
			get { return _currentCommand; }
		}
		
		/// <summary>
		/// Gets the current execution status of the ability.
		/// </summary>
		public AbilityStatus Status
		{
			get { return _status; }
		}

		protected AbilityUsed _currentCommand;
        protected Unit _unit;
    	protected Unit _targetUnit;
        protected AbilityStatus _status;
		private FinishAbilityDelegate _finishAbilityInvoker;
		
        public bool StartCommandRequest(UseAbility request)
        {
            if(ShouldProcess(request))
            {
				// If this unit was stealthy before they are no longer stealthy
				Unit unit = Game.GetUnit(request.PlayerId, request.UnitId);
				// Using any ability removes invulnerability first, even when it goes on to miss.
				unit.ClearEffectsOfType(typeof(InvulnerableEffect));
				
				// The AbilityUsed command is the message sent between clients and servers and vice versa.
		        AbilityUsed command = new AbilityUsed();
				
				// Fill in the information about the ability being used
		        command.AbilityIndex = request.AbilityIndex;
		        command.SourcePlayerId = request.PlayerId;
		        command.SourceUnitId = request.UnitId;
		        command.TargetLocation = request.TargetLocation;
		        
		        // Any inherited ability can modify a command
		        ModifyCommand(ref command);
		        _currentCommand = command;
				
				// Target Unit could be null if the clicked location has no unit
				Tile targetTile = Game.Map.TileAt(request.TargetLocation);
				if (targetTile != null)
				{
					// _targetUnit is kept from the last use when the tile is off the map.
					_targetUnit = targetTile.OccupyingUnit;
				}
				
				// Queue the output to be sent to the clients
				Game.QueueOutput(Game.WrapOutputUpdate(OutgoingGameUpdate.Type.AbilityUsed, _currentCommand));
				
				// Consume the energy for using this ability remember delta 
				// is negative for consumption
				_unit.ApplyEnergyDelta(-Stats.EnergyCost);

				// Set the ability to animating which will evaluate the status and lead to the execution chain
				ChangeStatus(AbilityStatus.Animating);

				// You can use the command for Client Side Prediction in the future
				return true;
            }
            
            return false;
        }
		
		/// <summary>
		/// Forces an ability to start.  Should only be used in test cases.  Be careful
		/// when you use it, because it does not check ShouldProcess.  AbilityStartCommandRequest
		/// does all of the things that are expected to happen before an ability is used.
		/// </summary>
		[Obsolete("Force Start does not check ShouldProcess. Use StartCommandRequest Instead. This is only used for tests like the MoveFailedTest so it can get passed the ShouldProcess failsafe check.")]
		public void ForceStartCommandRequest(Vector2i target)
		{
			// If this unit was stealthy before they are no longer stealthy
			_unit.ClearEffectsOfType(typeof(InvulnerableEffect));

			// The AbilityUsed command is the message sent between
			// clients and servers and vice versa.
			AbilityUsed command = new AbilityUsed();

			// Fill in the information about the ability being used
			command.AbilityIndex = AbilityIndex;
			command.SourcePlayerId = _unit.PlayerId;
			command.SourceUnitId = _unit.UnitId;
			command.TargetLocation = target;

			// Any inherited ability can modify a command
			ModifyCommand(ref command);
			_currentCommand = command;

			// Target Unit could be null if the clicked location has no unit
			Tile targetTile = Game.Map.TileAt(target);

			if (targetTile != null)
			{
				_targetUnit = targetTile.OccupyingUnit;
			}

			// Queue the output to be sent to the clients
			Game.QueueOutput(Game.WrapOutputUpdate(OutgoingGameUpdate.Type.AbilityUsed, _currentCommand));

			// Consume the energy for using this ability remember delta
			// is negative for consumption
			_unit.ApplyEnergyDelta(-Stats.EnergyCost);

			// Set the ability to animating which will evaluate the status and lead to the execution chain
			ChangeStatus(AbilityStatus.Animating);
		}

		public void Initialize(int abilityIndex, Unit abilityOwner)
		{
			AbilityIndex = abilityIndex;
			_unit = abilityOwner;
		}

		public Targetability.TargetResult CheckRequirements(Vector2i targetLocation)
		{
			// Unit requirements, such as energy, are checked first, and a failure there is
			// returned without any target check.
			Targetability.TargetResult result = CheckUnitRequirements();

			if (result == Targetability.TargetResult.Success )
			{
				result = CheckTargetRequirements(targetLocation);
			}
			
			return result;
		}
		
		public Targetability.TargetResult CheckUnitRequirements()
		{
			return Stats.Targetability.CheckUnitRequirements(_unit, Stats.EnergyCost, AbilityIndex);
		}
		
		public virtual Targetability.TargetResult CheckTargetRequirements(Vector2i targetLocation)
		{
			// A location off the map reports TargetAbilityLocationInvalid.
			Targetability.TargetResult result = Targetability.TargetResult.TargetAbilityLocationInvalid;
			Tile toTargetTile = Game.Map.TileAt(targetLocation);

			if (toTargetTile != null)
			{
				result = Stats.Targetability.CheckTargetRequirements(_unit.Tile, toTargetTile, _unit, toTargetTile.OccupyingUnit, Game.Map.Shared);
			}

			return result;	
		}
		
        protected virtual void FinishCommand()
        {
			// Set the status to finished which will evaluate and run the FinishedStatus case.
			ChangeStatus(Ability.AbilityStatus.Finished);

			// Let's observers know we're done
			if (_finishAbilityInvoker != null)
			{
				// Listeners run after the status has already gone through Finished back to Ready,
				// so they see a reusable ability.
				_finishAbilityInvoker(this);
			}
        	
			AbilityFinished finished = new AbilityFinished();
			finished.PlayerId = _unit.PlayerId;
			finished.UnitId = _unit.UnitIndex;
			finished.AbilityIndex = AbilityIndex;
			
			Game.QueueOutput(Game.WrapOutputUpdate(OutgoingGameUpdate.Type.AbilityFinished, finished));
			// Now the ability can be re-used
        }

        protected virtual void ModifyCommand(ref AbilityUsed command) {}

		protected void ChangeStatus(AbilityStatus nextStatus)
		{
			// Setting the current status again does nothing, which stops the same stage from
			// running twice.
			if (_status != nextStatus)
			{
				_status = nextStatus;
				EvaluateStatus();
			}
		}
		
		protected virtual void ExecuteFinished() {}

		protected virtual void EvaluateStartedStatus()
		{
			if (_status == AbilityStatus.Started)
			{
				ExecuteStarted();

				// No multi-frame logic so this can jump to finished
				FinishCommand();
			}
		}

        private void EvaluateStatus()
        {
            switch (_status)
            {
				case AbilityStatus.Ready:
                    break;
                case AbilityStatus.Animating:
                    StartCoroutine(StartAfterAnimationDelay());
                    break;
                case AbilityStatus.Started:
					EvaluateStartedStatus();
                    break;
                case AbilityStatus.Finished:
                    ExecuteFinished();
                    ChangeStatus(AbilityStatus.Ready);
                    break;
            }
        }
        
        private IEnumerator StartAfterAnimationDelay()
        {
            // A StartDelay of 0 still yields once, so Started always begins on a later frame.
            yield return new WaitForSeconds(Stats.StartDelay);
            
            ChangeStatus(AbilityStatus.Started);
        }
        
        private bool ShouldProcess(UseAbility command)
        {
			// The checks go from cheapest to most costly. The first failure is logged and rejects
			// the command.
			if (
                _unit.IsDead)
            {
				Logging.LogDebug(Logging.Category.Game, string.Format("Command {0} at {1} ignored for unit:{2} {3} because the unit is dead", command.AbilityIndex,  command.TargetLocation, _unit.PlayerId, _unit.UnitId));
                return false;
            }
            
            if (_unit.IsUsingAbility)
            {
				Logging.LogDebug(Logging.Category.Game, string.Format("Command {0} at {1} ignored for unit:{2} {3} because the unit is using ability", command.AbilityIndex,  command.TargetLocation, _unit.PlayerId, _unit.UnitId));
                return false;
            }
            
            if (!Game.Running)
            {
				Logging.LogDebug(Logging.Category.Game, string.Format("Command {0} at {1} ignored for unit:{2} {3} because the game is not running", command.AbilityIndex,  command.TargetLocation, _unit.PlayerId, _unit.UnitId));
                return false;
            }

			Targetability.TargetResult targetResult = CheckRequirements(command.TargetLocation);
            if (targetResult != Targetability.TargetResult.Success)
            {
                Logging.LogDebug(Logging.Category.Game, string.Format("Command {0} at {1} ignored for unit:{2} {3} because of {4}", command.AbilityIndex,  command.TargetLocation, _unit.PlayerId, _unit.UnitId, targetResult));
                return false;
            }

            return true;
        }
		
		protected override void SetSerializedData(SerializedData serializedObject)
		{
			Stats = (AbilityStats)serializedObject;
		}
    }
}
