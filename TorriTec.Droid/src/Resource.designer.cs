namespace TorriTec.Droid {
    public partial class Resource {
        public partial class Drawable {
            
            public const int notification_icon_background = 2131230720;
            
            static Drawable() {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Drawable() {
            }
        }
        public partial class Mipmap {
            
            public const int icon = 2131623936;
            
            static Mipmap() {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Mipmap() {
            }
        }
        public partial class Xml {
            
            public const int file_paths = 2131886080;
            
            public const int image_share_filepaths = 2131886081;
            
            public const int network_security_config = 2131886082;
            
            public const int standalone_badge = 2131886083;
            
            public const int standalone_badge_gravity_bottom_end = 2131886084;
            
            public const int standalone_badge_gravity_bottom_start = 2131886085;
            
            public const int standalone_badge_gravity_top_start = 2131886086;
            
            public const int standalone_badge_offset = 2131886087;
            
            public const int xamarin_essentials_fileprovider_file_paths = 2131886088;
            
            static Xml() {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
        public partial class Styleable {
            
            private Styleable() {
            }
        }
    }
}
