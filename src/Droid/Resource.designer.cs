#pragma warning disable 1591

namespace CalvaLio.Droid {
	
	
	/// <summary>
	///  A helper class which generates reference values to a resource
	/// </summary>
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Color {
			
			// aapt resource value: 0x7f05002f
			public const int colorPrimary = 2131034159;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
	}
}
