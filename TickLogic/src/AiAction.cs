/*
 * Holds one candidate ability command together with its value and energy cost, and ranks it by
 * value per unit of energy.
 */
using TickShared;

namespace TickLogic
{
		public class AiAction
		{
				private UseAbility _command;
				private float _value;
				private int _energyCost;

				public float Effectiveness {
						get {
								// Float divided by int, so value 6 at cost 4 gives 1.5; a zero
								// cost gives infinity, or NaN when value is also zero.
								return Value / _energyCost;
						}
				}

				public float Value {
						get {
								return _value;
						}
				}

				public UseAbility Command {
						get {
								return _command;
						}
				}

				
				public AiAction (float value, int energyCost, UseAbility command)
				{
						_value = value;
						_command = command;
						_energyCost = energyCost;
				}
		}
}
