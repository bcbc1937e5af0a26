/*
 * Queue contract: outgoing updates are written, and incoming updates are written as input and read
 * back as a list.
 */
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
    public interface IGameUpdateQueue
    {
        void WriteUpdate(WrappedOutgoingGameUpdate update);

        List<WrappedIncomingGameUpdate> ReadUpdates();

        void WriteInput(WrappedIncomingGameUpdate update);
    }
}
