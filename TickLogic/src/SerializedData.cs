/*
 * Holds a tick object's name and type as two public string fields.
 */
using System;

namespace TickLogic
{
    public class SerializedData
    {
        public String TickObjectName;
        public String TickObjectType;
    }
}
