#pragma warning disable 1591

namespace AmbientiConfinati.Droid {
    
    
    public partial class Resource {
        
        public partial class Drawable {
            
            // aapt resource value: 0x7f070000
            public const int loginWall = 2131165184;
            
            // aapt resource value: 0x7f070001
            public const int Tb_AddIco = 2131165185;
            
            // aapt resource value: 0x7f070002
            public const int Tb_CameraIco = 2131165186;
            
            // aapt resource value: 0x7f070003
            public const int Tb_DeleteIco = 2131165187;
            
            // aapt resource value: 0x7f070004
            public const int Tb_dwn = 2131165188;
            
            // aapt resource value: 0x7f070005
            public const int Tb_EndSearchIco = 2131165189;
            
            // aapt resource value: 0x7f070006
            public const int Tb_GalleryIco = 2131165190;
            
            // aapt resource value: 0x7f070007
            public const int Tb_InfoIco = 2131165191;
            
            // aapt resource value: 0x7f070008
            public const int Tb_NotSyncedIco = 2131165192;
            
            // aapt resource value: 0x7f070009
            public const int Tb_QrCode = 2131165193;
            
            // aapt resource value: 0x7f07000a
            public const int Tb_SaveIco = 2131165194;
            
            // aapt resource value: 0x7f07000b
            public const int Tb_SearchIco = 2131165195;
            
            // aapt resource value: 0x7f07000c
            public const int Tb_SettingsIco = 2131165196;
            
            // aapt resource value: 0x7f07000d
            public const int Tb_StudyCase = 2131165197;
            
            // aapt resource value: 0x7f07000e
            public const int Tb_SyncedIco = 2131165198;
            
            // aapt resource value: 0x7f07000f
            public const int Tb_toggle_left = 2131165199;
            
            // aapt resource value: 0x7f070010
            public const int Tb_toggle_right = 2131165200;
            
            // aapt resource value: 0x7f070011
            public const int text_clear_button_bg = 2131165201;
            
            static Drawable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Drawable() {
            }
        }
        
        public partial class Styleable {
            
            static Styleable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Styleable() {
            }
        }
        
        public partial class Transition {
            
            // aapt resource value: 0x7f110000
            public const int lb_browse_enter_transition = 2131820544;
            
            // aapt resource value: 0x7f110001
            public const int lb_browse_entrance_transition = 2131820545;
            
            // aapt resource value: 0x7f110002
            public const int lb_browse_headers_in = 2131820546;
            
            // aapt resource value: 0x7f110003
            public const int lb_browse_headers_out = 2131820547;
            
            // aapt resource value: 0x7f110004
            public const int lb_browse_return_transition = 2131820548;
            
            // aapt resource value: 0x7f110005
            public const int lb_details_enter_transition = 2131820549;
            
            // aapt resource value: 0x7f110006
            public const int lb_details_return_transition = 2131820550;
            
            // aapt resource value: 0x7f110007
            public const int lb_enter_transition = 2131820551;
            
            // aapt resource value: 0x7f110008
            public const int lb_guidedstep_activity_enter = 2131820552;
            
            // aapt resource value: 0x7f110009
            public const int lb_guidedstep_activity_enter_bottom = 2131820553;
            
            // aapt resource value: 0x7f11000a
            public const int lb_return_transition = 2131820554;
            
            // aapt resource value: 0x7f11000b
            public const int lb_shared_element_enter_transition = 2131820555;
            
            // aapt resource value: 0x7f11000c
            public const int lb_shared_element_return_transition = 2131820556;
            
            // aapt resource value: 0x7f11000d
            public const int lb_title_in = 2131820557;
            
            // aapt resource value: 0x7f11000e
            public const int lb_title_out = 2131820558;
            
            // aapt resource value: 0x7f11000f
            public const int lb_vertical_grid_enter_transition = 2131820559;
            
            // aapt resource value: 0x7f110010
            public const int lb_vertical_grid_entrance_transition = 2131820560;
            
            // aapt resource value: 0x7f110011
            public const int lb_vertical_grid_return_transition = 2131820561;
            
            static Transition() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Transition() {
            }
        }
        
        public partial class Xml {
            
            // aapt resource value: 0x7f120000
            public const int file_paths = 2131886080;
            
            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
    }
}
#pragma warning restore 1591
