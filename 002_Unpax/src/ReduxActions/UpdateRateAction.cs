/*
 * Redux action that carries one float, Rate, as its payload.
 */
using Redux;

namespace Unpax.ReduxActions {
	class UpdateRateAction : IAction {
		public float Rate { get; }

		public UpdateRateAction(float rate) {
			Rate = rate;
		}
	}
}
