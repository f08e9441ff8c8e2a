/*
 * Nested Style resource class with no instances, only one-time static setup.
 */
#pragma warning disable 1591

namespace ClockWithPhoto.Droid {
	public partial class Resource {
		
		public partial class Style {
			
			static Style() {
				// Runs once before the class is first used, updating resource ID values at
				// runtime.
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
