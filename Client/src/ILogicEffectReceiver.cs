/// <summary>
/// A tile or unit that holds logic effect instances.
/// </summary>
public interface ILogicEffectReceiver
{
	void RemoveEffectInstance(LogicEffect effect);
}
