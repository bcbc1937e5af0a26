/*
 * Queue of log strings with a size, drained through a consuming enumerable.
 */
using System;
using System.Collections.Generic;

namespace TickLogic
{
    public interface ILoggingQueue
    {
        int Size { get; }

        void Add(String log);

        IEnumerable<String> GetConsumingEnumerable();
    }
}
