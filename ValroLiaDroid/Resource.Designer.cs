#pragma warning disable 1591

namespace ValroLia.Droid {
	
	
	/// <summary>Helper class that allows access to Android resources</summary>
	public partial class Resource {
		public partial class Id {
			
			// aapt resource value: 0x7F090000
			public const int animationView = 2131296256;
			
			// aapt resource value: 0x7F090001
			public const int appNameTv = 2131296257;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>Private constructor, to disallow instantiation</summary>
			private Id() {
			}
		}
		public partial class Layout {
			
			// aapt resource value: 0x7F0C0000
			public const int activity_splash = 2131492864;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>Private constructor, to disallow instantiation</summary>
			private Layout() {
			}
		}
		public partial class Styleable {
			
			/// <summary>Private constructor, to disallow instantiation</summary>
			private Styleable() {
			}
		}
		public partial class Xml {
			
			// aapt resource value: 0x7F130000
			public const int image_share_filepaths = 2131951616;
			
			// aapt resource value: 0x7F130001
			public const int network_security_config = 2131951617;
			
			// aapt resource value: 0x7F130002
			public const int standalone_badge = 2131951618;
			
			// aapt resource value: 0x7F130003
			public const int standalone_badge_gravity_bottom_end = 2131951619;
			
			// aapt resource value: 0x7F130004
			public const int standalone_badge_gravity_bottom_start = 2131951620;
			
			// aapt resource value: 0x7F130005
			public const int standalone_badge_gravity_top_start = 2131951621;
			
			// aapt resource value: 0x7F130006
			public const int standalone_badge_offset = 2131951622;
			
			// aapt resource value: 0x7F130007
			public const int xamarin_essentials_fileprovider_file_paths = 2131951623;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>Private constructor, to disallow instantiation</summary>
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
