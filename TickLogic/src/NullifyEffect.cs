/*
 * A unit effect that counts attacks it nullifies, shows an absorb text at the unit each time, and
 * clears itself when the count runs out. The counter is set on activation from
 * InitialNullifyCounter. A value of zero or less means the counter is never decremented and the
 * effect never clears itself this way.
 */
using TickShared;

namespace TickLogic
{
    public class NullifyEffect : UnitEffect
    {
        private int _nullifyCount;
        private NullifyEffectStats _stats;

        /// <summary>
        /// Remaining nullifications. It stays at its initial value when InitialNullifyCounter is
        /// not positive.
        /// </summary>
        public int NullifyCount
        {
            get { return _nullifyCount; }
        }

        public float NullifyReduction
        {
            get { return _stats.NullifyReduction; }
        }

        /// <summary>
        /// With InitialNullifyCounter 2, the first call leaves 1 and the second reaches 0 and calls
        /// Clear.
        /// </summary>
        public void AttackNullified()
        {
            QueueTextEvent();
            if (_stats.InitialNullifyCounter > 0)
            {
                _nullifyCount--;
                if (_nullifyCount <= 0)
                {
                    Clear();
                }
            }
        }

        protected override void SetSerializedData(SerializedData serializedObject)
        {
            // Cast with as, so _stats is null when the data is not NullifyEffectStats. It is
            // assigned before the base setter runs.
            _stats = serializedObject as NullifyEffectStats;
            base.SetSerializedData(serializedObject);
        }

        protected override void Activate(Unit target)
        {
            _nullifyCount = _stats.InitialNullifyCounter;
        }

        private void QueueTextEvent()
        {
            Unit target = Target as Unit;
            if (target != null && target.Tile != null)
            {
                TextEvent textEvent = new TextEvent();
                textEvent.Location = target.TilePosition;
                textEvent.MessageType = TextEvent.Message.AbsorbPanel;
                Game.QueueOutput(Game.WrapOutputUpdate(OutgoingGameUpdate.Type.TextEvent, textEvent));
            }
        }
    }
}
