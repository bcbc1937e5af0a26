/*
 * Contract for objects holding persistent effects: add or remove them by instance or name, clear
 * them by type or id, and query ids and conditions.
 */
using System;
using System.Collections.Generic;

namespace TickLogic
{
    public interface EffectReceiver
    {
        List<String> EffectNames { get; }

        void AddPersistentEffect(Effect effect);

        void RemovePersistentEffect(Effect effect);

        void RemovePersistentEffect(String objectName);

        void ClearEffectsOfType(Type type);

        void ClearEffectsWithId(String objectName);

        bool HasEffectWithId(String objectName);

        bool HasCondition(String condition);
    }
}
