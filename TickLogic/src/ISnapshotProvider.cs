/*
 * Builds a snapshot as a list of outgoing game updates.
 */
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
    public interface ISnapshotProvider
    {
        List<OutgoingGameUpdate> ConstructSnapshot();
    }
}
