#pragma warning disable 1591

namespace BarcodeScanner.Droid {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f080000
			public const int content_scanner = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int exitButton = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int flashlightButton = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int graphicOverlay = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int preview = 2131230724;
			
			// aapt resource value: 0x7f080005
			public const int zoom_seekbar = 2131230725;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f0b0000
			public const int content_scanner = 2131427328;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
	}
}
