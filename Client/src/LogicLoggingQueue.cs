/*
 * Implements the logging queue as a sink that discards every entry and always reports empty.
 */
using System.Collections.Generic;
using TickLogic;

public class LogicLoggingQueue : ILoggingQueue
{
    public void Add( string log )
    {
    }

    public IEnumerable<string> GetConsumingEnumerable()
    {
        return new string[] { };
    }
    
    public int Size{get{return 0;}}
}
