/*
 * Moves a unit one tile at a time along a grid path as a coroutine. The unit is the source when
 * MoveSelf is set, otherwise the target. Activation computes the path if none was assigned,
 * applies start effects, then animates and occupies each tile in turn. Per-tile effects go on
 * intermediate tiles, and collision effects apply when a step is refused. InterruptMovement may be
 * called while the coroutine runs; the loop checks the flag after each wait. Finish effects, Clear
 * and the MoveFinished event always run last.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
    public class MovementEffect : UnitEffect
    {
        public delegate void FinishMoveDelegate();
        /// <summary>
        /// Explicit accessors over _finishMoveInvoker, which FinishMove invokes after Clear.
        /// </summary>
        public event FinishMoveDelegate MoveFinished
        {
            add { _finishMoveInvoker += value; }
            remove { _finishMoveInvoker -= value; }
        }

        public enum InterruptType
        {
            NotInterrupted,
            Ensnare,
            OtherMovement
        }
    
        /// <summary>
        /// Grid positions, where index 0 is the starting tile. If this is null at activation,
        /// CheckForMovementPath builds it as a teleport or push path.
        /// </summary>
        public List<Vector2i> MovementPath;
        private InterruptType _interrupted = InterruptType.NotInterrupted;
        public MovementEffectStats MovementEffectStats;
        private FinishMoveDelegate _finishMoveInvoker;
        /// <summary>
        /// The tile the moving unit is expected to stand on at the current step. InterruptMovement
        /// recenters the unit on it.
        /// </summary>
        private Tile _currentTile;

        private Unit _unitToMove
        {
            get {
                return MovementEffectStats.MoveSelf ? Source : (Unit)Target;
            }
        }

        private bool _isInterrupted
        {
            get
            {
                return _interrupted != InterruptType.NotInterrupted;
            }
        }

        private bool _isOwnMovement
        {
            get
            {
                return MovementEffectStats.MoveSelf;
            }
        }

        /// <summary>
        /// Seconds to cross one tile, scaled by the Source's speed even when another unit is moved.
        /// For example, SecondsPerTile 0.4 at Speed 2 gives 0.2.
        /// </summary>
        private float _arrivalDelta
        {
            get
            {
                return MovementEffectStats.SecondsPerTile / Source.Speed;
            }
        }

        /// <summary>
        /// Sets the flag and recenters at once when a current tile is known. The loop then exits at
        /// its next check.
        /// </summary>
        public void InterruptMovement(InterruptType interruptType)
        {
            _interrupted = interruptType;
            if (_currentTile != null)
            {
                MoveToCenter(_currentTile);
            }
        }

        protected override void Activate(Unit target)
        {
            StartCoroutine(SendMovementUpdates());
        }

        public IEnumerator SendMovementUpdates()
        {
            CheckForMovementPath();         
            CheckTextEvents();

            float endAnimationWait = 0;

            // The longest DelaySeconds among compound start effects. Each step's wait is
            // subtracted from it, so the final wait covers only what remains.
            float effectsAppliedDelay = 0;
            _currentTile = _unitToMove.Tile;
            foreach (string effect in MovementEffectStats.EffectsToApplyOnMoveStart)
            {
                Effect ef = Effect.CreateInstance(Game, Source, SourceAbility, effect);
                ef.Apply(_unitToMove.Tile);
                CompoundEffect compoundEffect = ef as CompoundEffect;
                if (compoundEffect != null)
                    effectsAppliedDelay = Mathf.Max(effectsAppliedDelay, ((CompoundEffectStats)compoundEffect.Stats).DelaySeconds);   
            }

            if (MovementEffectStats.MovementStartDelay > 0)
            {
                yield return new WaitForSeconds(MovementEffectStats.MovementStartDelay);
            }

            int movementIndex = 1;
            // Starts at 1 because MovementPath[0] is the start position. Each pass moves from
            // index - 1 to index.
            while (MovementPath != null && movementIndex < MovementPath.Count)
            {           
                _currentTile = Game.Map.TileAt(MovementPath[movementIndex - 1]);
                // Stops if the unit is no longer on the expected tile, for example because
                // something else moved it, or if movement was interrupted.
                if ((_currentTile != null && _currentTile != _unitToMove.Tile) || _isInterrupted)
                {
                    break;
                }
                Tile targetTile = Game.Map.TileAt(MovementPath[movementIndex]);

                // A refused move on step 1 needs no recentering, because the unit has not left the
                // center yet. Later steps return it to the center of its current tile.
                if (!MoveToEdge(targetTile, movementIndex))
                {
                    if (movementIndex > 1)
                    {
                        MoveToCenter(_currentTile);
                        endAnimationWait = _arrivalDelta * .5f;
                    }
                    ProcessCollisionEffects(_currentTile, targetTile);
                    break;
                }

                // Step 1 runs center to edge, which takes half the time; later steps run edge to
                // edge. With _arrivalDelta 0.2 the waits are 0.1, then 0.2, 0.2.
                float arrivalDelta = GetArrivalDelta(movementIndex);
                effectsAppliedDelay = Mathf.Max(effectsAppliedDelay - arrivalDelta, 0);
                yield return new WaitForSeconds(arrivalDelta);

                if (_isInterrupted)
                {
                    break;
                }

                // Occupy can refuse the tile at arrival. The unit then slides back to the previous
                // tile's center, and collision effects apply.
                if (!_unitToMove.Occupy(targetTile, Targetability.GetPathing(MovementEffectStats.PathingDelegate), MovementEffectStats.SendBlockedEvent))
                {
                    // Collision
                    MoveToCenter(_currentTile);
                    endAnimationWait = _arrivalDelta * .5f;
                    ProcessCollisionEffects(_currentTile, targetTile);
                    break;
                }

                // On the final step or after an interrupt the unit now owns targetTile, so it
                // settles at that tile's center.
                if (_isInterrupted || movementIndex == MovementPath.Count - 1)
                {
                    // Halt movement, controlling player interrupted the animation or we reached our destination
                    MoveToCenter(targetTile);
                    endAnimationWait = _arrivalDelta * .5f;
                    break;
                }

                // Reached only for intermediate tiles, so per-tile effects never fire on the
                // destination tile.
                Effect.ApplyEffectsToTile(Game, Source, SourceAbility,
                    MovementEffectStats.EffectsToApplyOnMoveTile, _unitToMove.Tile);

                ++movementIndex;
            }
            
            // Waits the longer of the half-tile settle animation and any remaining start-effect
            // delay before finishing.
            if (endAnimationWait > 0 || effectsAppliedDelay > 0)
            {
                yield return new WaitForSeconds(Mathf.Max(endAnimationWait, effectsAppliedDelay));
            }
            FinishMove();
        }

        protected override void SetSerializedData(SerializedData serializedObject)
        {
            base.SetSerializedData(serializedObject);
            MovementEffectStats = (MovementEffectStats)Stats;
        }

        protected virtual void QueueTextEvent(Vector2i textLocation)
        {
            TextEvent textEvent = new TextEvent();
            textEvent.Location = textLocation;
            textEvent.MessageType =
                MovementEffectStats.PushDirection.Y < 0 ? TextEvent.Message.Up : TextEvent.Message.Push;
            Game.QueueOutput(Game.WrapOutputUpdate(OutgoingGameUpdate.Type.TextEvent, textEvent));
        }

        /// <summary>
        /// Finish effects apply only if the unit still has a tile. Clear runs before the listeners
        /// are notified.
        /// </summary>
        private void FinishMove()
        {
            foreach (string effect in MovementEffectStats.EffectsToApplyOnMoveFinish)
            {
                if (_unitToMove.Tile != null)
                {
                    Effect ef = Effect.CreateInstance(Game, Source, SourceAbility, effect);
                    ef.Apply(_unitToMove.Tile);
                }
            }

            Clear();

            if (_finishMoveInvoker != null)
            {
                _finishMoveInvoker.Invoke();
            }
        }

        /// <summary>
        /// Asks the stats which effects a blocked move from sourceTile to targetTile produces,
        /// without recursion, for the unit on sourceTile, and applies them.
        /// </summary>
        private void ProcessCollisionEffects(Tile sourceTile, Tile targetTile)
        {
            List<Pair<Tile, EffectStats>> collisionEffects = new List<Pair<Tile, EffectStats>>();
            MovementEffectStats.EffectStatsToApply(collisionEffects, Game.Map, sourceTile.OccupyingUnit, sourceTile,
                targetTile, false);
            Effect.ApplyEffectsToTile(Game, Source, SourceAbility, collisionEffects); // Apply the effects for the collision, right on top of the main unit
        }

        private void CheckForMovementPath()
        {
            if (MovementPath == null)
            {
                // A teleport needs the source on a tile; otherwise a push path from the source
                // toward the moved unit is built.
                if (MovementEffectStats.PathingDelegate == Targetability.PathingDelegate.Teleport &&
                    Source.Tile != null)
                {
                    MovementPath = MovementEffectStats.GetTeleportPath(Source.TilePosition,
                        SourceAbility.CurrentCommand.TargetLocation);
                }
                else
                {
                    MovementPath = MovementEffectStats.GetPushPath(Game.Map, Source.Tile, _unitToMove.Tile,
                        SourceAbility.CurrentCommand.TargetLocation);
                }
            }
        }

        private void CheckTextEvents()
        {
            if (MovementEffectStats.SendTextEvent)
            {
                QueueTextEvent(_unitToMove.TilePosition);
            }
        }

        /// <summary>
        /// Half of _arrivalDelta, the time to go from a tile edge to its center.
        /// </summary>
        private bool MoveToCenter(Tile targetTile)
        {
            return _unitToMove.MoveTowards(targetTile, _arrivalDelta * .5f, _isOwnMovement,
                Targetability.GetPathing(MovementEffectStats.PathingDelegate), MovementEffectStats.Animation);
        }

        /// <summary>
        /// Uses the step-dependent time, half on the first step.
        /// </summary>
        private bool MoveToEdge(Tile targetTile, int movementStep)
        {
            return _unitToMove.MoveTowards(targetTile, GetArrivalDelta(movementStep), _isOwnMovement,
                Targetability.GetPathing(MovementEffectStats.PathingDelegate), MovementEffectStats.Animation);
        }

        private float GetArrivalDelta(int movementStep)
        {
            return movementStep == 1 ? _arrivalDelta * 0.5f : _arrivalDelta;
        }
    }
}
