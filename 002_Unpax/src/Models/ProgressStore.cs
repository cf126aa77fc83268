/*
 * Plain holder for a float rate and a last file name.
 */
namespace Unpax.Models {
	class ProgressStore {
		public float rate;
		public string lastFile;
	}
}
