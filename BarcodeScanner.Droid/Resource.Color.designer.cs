#pragma warning disable 1591

namespace BarcodeScanner.Droid {
	public partial class Resource {
		
		private Resource() {
		}
		
		public partial class Color {
			
			// aapt resource value: 0x7f020051
			public const int primary = 2130837585;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
	}
}
#pragma warning restore 1591
