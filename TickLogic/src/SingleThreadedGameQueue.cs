/*
 * Holds game input and output as two FIFO queues in one thread, with no locking. The game writes
 * to the outgoing queue. Player inputs go to the incoming queue, each wrapped with its player id.
 * Each read drains its whole queue in arrival order into a new list, which is empty when nothing
 * is waiting.
 */
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
    public class SingleThreadedGameQueue : IGameUpdateQueue
    {
        private Queue<WrappedIncomingGameUpdate> _incomingQueue;
        private Queue<WrappedOutgoingGameUpdate> _outgoingQueue;

        public SingleThreadedGameQueue()
        {
            _incomingQueue = new Queue<WrappedIncomingGameUpdate>();
            _outgoingQueue = new Queue<WrappedOutgoingGameUpdate>();
        }

        public void WriteUpdate(WrappedOutgoingGameUpdate update)
        {
            _outgoingQueue.Enqueue(update);
        }

        public List<WrappedIncomingGameUpdate> ReadUpdates()
        {
            List<WrappedIncomingGameUpdate> result = new List<WrappedIncomingGameUpdate>();
            while (_incomingQueue.Count > 0)
            {
                result.Add(_incomingQueue.Dequeue());
            }
            return result;
        }

        public List<WrappedOutgoingGameUpdate> ReadOutgoingUpdates()
        {
            List<WrappedOutgoingGameUpdate> result = new List<WrappedOutgoingGameUpdate>();
            while (_outgoingQueue.Count > 0)
            {
                result.Add(_outgoingQueue.Dequeue());
            }
            return result;
        }

        /// <summary>
        /// Wraps a single update in a one-element list tagged with the player id, then enqueues it
        /// as input.
        /// </summary>
        public void WriteUpdateFromPlayer(int playerId, IncomingGameUpdate update)
        {
            WrappedIncomingGameUpdate wrappedUpdate = new WrappedIncomingGameUpdate();
            wrappedUpdate.PlayerId = playerId;
            wrappedUpdate.Updates = new List<IncomingGameUpdate>();
            wrappedUpdate.Updates.Add(update);
            WriteInput(wrappedUpdate);
        }

        public void WriteInput(WrappedIncomingGameUpdate wrappedUpdate)
        {
            _incomingQueue.Enqueue(wrappedUpdate);
        }
    }
}
