/*
 * Redux action that carries one string, File, as its payload.
 */
using Redux;

namespace Unpax.ReduxActions {
	class UpdateFileAction : IAction {
		public string File { get; }

		public UpdateFileAction(string file) {
			File = file;
		}
	}
}
