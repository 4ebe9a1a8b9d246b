#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("Dalvotra.Droid.Resource", IsApplication=true)]
namespace Dalvotra.Droid
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    public partial class Resource
    {
        public partial class Fraction
        {
            
            // aapt resource value: 0x7f090000
            public const int lb_browse_header_unselect_alpha = 2131296256;
            
            // aapt resource value: 0x7f090001
            public const int lb_browse_rows_scale = 2131296257;
            
            // aapt resource value: 0x7f090002
            public const int lb_focus_zoom_factor_large = 2131296258;
            
            // aapt resource value: 0x7f090003
            public const int lb_focus_zoom_factor_medium = 2131296259;
            
            // aapt resource value: 0x7f090004
            public const int lb_focus_zoom_factor_small = 2131296260;
            
            // aapt resource value: 0x7f090005
            public const int lb_focus_zoom_factor_xsmall = 2131296261;
            
            // aapt resource value: 0x7f090006
            public const int lb_search_bar_speech_orb_max_level_zoom = 2131296262;
            
            // aapt resource value: 0x7f090007
            public const int lb_search_orb_focused_zoom = 2131296263;
            
            // aapt resource value: 0x7f090008
            public const int lb_view_active_level = 2131296264;
            
            // aapt resource value: 0x7f090009
            public const int lb_view_dimmed_level = 2131296265;
            
            static Fraction()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Fraction()
            {
            }
        }
        
        public partial class Animation
        {
            
            // aapt resource value: 0x7f010000
            public const int abc_fade_in = 2130771968;
            
            // aapt resource value: 0x7f010001
            public const int abc_fade_out = 2130771969;
            
            // aapt resource value: 0x7f010002
            public const int abc_grow_fade_in_from_bottom = 2130771970;
            
            // aapt resource value: 0x7f010003
            public const int abc_popup_enter = 2130771971;
            
            // aapt resource value: 0x7f010004
            public const int abc_popup_exit = 2130771972;
            
            // aapt resource value: 0x7f010005
            public const int abc_shrink_fade_out_from_bottom = 2130771973;
            
            // aapt resource value: 0x7f010006
            public const int abc_slide_in_bottom = 2130771974;
            
            // aapt resource value: 0x7f010007
            public const int abc_slide_in_top = 2130771975;
            
            // aapt resource value: 0x7f010008
            public const int abc_slide_out_bottom = 2130771976;
            
            // aapt resource value: 0x7f010009
            public const int abc_slide_out_top = 2130771977;
            
            // aapt resource value: 0x7f01000a
            public const int abc_tooltip_enter = 2130771978;
            
            // aapt resource value: 0x7f01000b
            public const int abc_tooltip_exit = 2130771979;
            
            // aapt resource value: 0x7f01000c
            public const int btn_checkbox_indeterminate_to_checked_box_inner_merged_animation = 2130771980;
            
            // aapt resource value: 0x7f01000d
            public const int btn_checkbox_indeterminate_to_checked_box_outer_merged_animation = 2130771981;
            
            // aapt resource value: 0x7f01000e
            public const int btn_checkbox_indeterminate_to_checked_icon_null_animation = 2130771982;
            
            // aapt resource value: 0x7f01000f
            public const int btn_checkbox_to_checked_box_inner_merged_animation = 2130771983;
            
            // aapt resource value: 0x7f010010
            public const int btn_checkbox_to_checked_box_outer_merged_animation = 2130771984;
            
            // aapt resource value: 0x7f010011
            public const int btn_checkbox_to_checked_icon_null_animation = 2130771985;
            
            // aapt resource value: 0x7f010012
            public const int btn_checkbox_to_indeterminate_from_checked_box_inner_merged_animation = 2130771986;
            
            // aapt resource value: 0x7f010013
            public const int btn_checkbox_to_indeterminate_from_checked_icon_null_animation = 2130771987;
            
            // aapt resource value: 0x7f010014
            public const int btn_checkbox_to_indeterminate_from_unchecked_box_inner_merged_animation = 2130771988;
            
            // aapt resource value: 0x7f010015
            public const int btn_checkbox_to_indeterminate_from_unchecked_box_outer_merged_animation = 2130771989;
            
            // aapt resource value: 0x7f010016
            public const int btn_checkbox_to_indeterminate_from_unchecked_icon_null_animation = 2130771990;
            
            // aapt resource value: 0x7f010017
            public const int btn_checkbox_to_unchecked_box_inner_merged_animation = 2130771991;
            
            // aapt resource value: 0x7f010018
            public const int btn_checkbox_to_unchecked_check_path_merged_animation = 2130771992;
            
            // aapt resource value: 0x7f010019
            public const int btn_checkbox_to_unchecked_from_indeterminate_box_inner_merged_animation = 2130771993;
            
            // aapt resource value: 0x7f01001a
            public const int btn_checkbox_to_unchecked_from_indeterminate_check_path_merged_animation = 2130771994;
            
            // aapt resource value: 0x7f01001b
            public const int btn_checkbox_to_unchecked_from_indeterminate_icon_null_animation = 2130771995;
            
            // aapt resource value: 0x7f01001c
            public const int btn_checkbox_to_unchecked_icon_null_animation = 2130771996;
            
            // aapt resource value: 0x7f01001d
            public const int btn_radio_to_off_mtrl_dot_group_animation = 2130771997;
            
            // aapt resource value: 0x7f01001e
            public const int btn_radio_to_off_mtrl_ring_outer_animation = 2130771998;
            
            // aapt resource value: 0x7f01001f
            public const int btn_radio_to_off_mtrl_ring_outer_path_animation = 2130771999;
            
            // aapt resource value: 0x7f010020
            public const int btn_radio_to_on_mtrl_dot_group_animation = 2130772000;
            
            // aapt resource value: 0x7f010021
            public const int btn_radio_to_on_mtrl_ring_outer_animation = 2130772001;
            
            // aapt resource value: 0x7f010022
            public const int btn_radio_to_on_mtrl_ring_outer_path_animation = 2130772002;
            
            // aapt resource value: 0x7f010023
            public const int design_bottom_sheet_slide_in = 2130772003;
            
            // aapt resource value: 0x7f010024
            public const int design_bottom_sheet_slide_out = 2130772004;
            
            // aapt resource value: 0x7f010025
            public const int design_snackbar_in = 2130772005;
            
            // aapt resource value: 0x7f010026
            public const int design_snackbar_out = 2130772006;
            
            // aapt resource value: 0x7f010027
            public const int EnterFromLeft = 2130772007;
            
            // aapt resource value: 0x7f010028
            public const int EnterFromRight = 2130772008;
            
            // aapt resource value: 0x7f010029
            public const int ExitToLeft = 2130772009;
            
            // aapt resource value: 0x7f01002a
            public const int ExitToRight = 2130772010;
            
            // aapt resource value: 0x7f01002b
            public const int fragment_close_enter = 2130772011;
            
            // aapt resource value: 0x7f01002c
            public const int fragment_close_exit = 2130772012;
            
            // aapt resource value: 0x7f01002d
            public const int fragment_fade_enter = 2130772013;
            
            // aapt resource value: 0x7f01002e
            public const int fragment_fade_exit = 2130772014;
            
            // aapt resource value: 0x7f01002f
            public const int fragment_fast_out_extra_slow_in = 2130772015;
            
            // aapt resource value: 0x7f010030
            public const int fragment_open_enter = 2130772016;
            
            // aapt resource value: 0x7f010031
            public const int fragment_open_exit = 2130772017;
            
            // aapt resource value: 0x7f010032
            public const int lb_decelerator_2 = 2130772018;
            
            // aapt resource value: 0x7f010033
            public const int lb_decelerator_4 = 2130772019;
            
            // aapt resource value: 0x7f010034
            public const int SfChart_Fade_In = 2130772020;
            
            // aapt resource value: 0x7f010035
            public const int SfChart_Fade_Out = 2130772021;
            
            // aapt resource value: 0x7f010036
            public const int SfChart_Scale_In = 2130772022;
            
            // aapt resource value: 0x7f010037
            public const int SfChart_Scale_Out = 2130772023;
            
            // aapt resource value: 0x7f010038
            public const int slide_in_right = 2130772024;
            
            // aapt resource value: 0x7f010039
            public const int slide_out_left = 2130772025;
            
            static Animation()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Animation()
            {
            }
        }
        
        public partial class Animator
        {
            
            // aapt resource value: 0x7f020000
            public const int design_appbar_state_list_animator = 2130837504;
            
            // aapt resource value: 0x7f020001
            public const int design_fab_hide_motion_spec = 2130837505;
            
            // aapt resource value: 0x7f020002
            public const int design_fab_show_motion_spec = 2130837506;
            
            // aapt resource value: 0x7f020003
            public const int lb_guidedactions_item_pressed = 2130837507;
            
            // aapt resource value: 0x7f020004
            public const int lb_guidedactions_item_unpressed = 2130837508;
            
            // aapt resource value: 0x7f020005
            public const int lb_guidedstep_slide_down = 2130837509;
            
            // aapt resource value: 0x7f020006
            public const int lb_guidedstep_slide_up = 2130837510;
            
            // aapt resource value: 0x7f020007
            public const int lb_onboarding_description_enter = 2130837511;
            
            // aapt resource value: 0x7f020008
            public const int lb_onboarding_logo_enter = 2130837512;
            
            // aapt resource value: 0x7f020009
            public const int lb_onboarding_logo_exit = 2130837513;
            
            // aapt resource value: 0x7f02000a
            public const int lb_onboarding_page_indicator_enter = 2130837514;
            
            // aapt resource value: 0x7f02000b
            public const int lb_onboarding_page_indicator_fade_in = 2130837515;
            
            // aapt resource value: 0x7f02000c
            public const int lb_onboarding_page_indicator_fade_out = 2130837516;
            
            // aapt resource value: 0x7f02000d
            public const int lb_onboarding_start_button_fade_in = 2130837517;
            
            // aapt resource value: 0x7f02000e
            public const int lb_onboarding_start_button_fade_out = 2130837518;
            
            // aapt resource value: 0x7f02000f
            public const int lb_onboarding_title_enter = 2130837519;
            
            // aapt resource value: 0x7f020010
            public const int lb_playback_bg_fade_in = 2130837520;
            
            // aapt resource value: 0x7f020011
            public const int lb_playback_bg_fade_out = 2130837521;
            
            // aapt resource value: 0x7f020012
            public const int lb_playback_controls_fade_in = 2130837522;
            
            // aapt resource value: 0x7f020013
            public const int lb_playback_controls_fade_out = 2130837523;
            
            // aapt resource value: 0x7f020014
            public const int lb_playback_description_fade_in = 2130837524;
            
            // aapt resource value: 0x7f020015
            public const int lb_playback_description_fade_out = 2130837525;
            
            // aapt resource value: 0x7f020016
            public const int lb_playback_rows_fade_in = 2130837526;
            
            // aapt resource value: 0x7f020017
            public const int lb_playback_rows_fade_out = 2130837527;
            
            // aapt resource value: 0x7f020018
            public const int mtrl_btn_state_list_anim = 2130837528;
            
            // aapt resource value: 0x7f020019
            public const int mtrl_btn_unelevated_state_list_anim = 2130837529;
            
            // aapt resource value: 0x7f02001a
            public const int mtrl_chip_state_list_anim = 2130837530;
            
            // aapt resource value: 0x7f02001b
            public const int mtrl_fab_hide_motion_spec = 2130837531;
            
            // aapt resource value: 0x7f02001c
            public const int mtrl_fab_show_motion_spec = 2130837532;
            
            // aapt resource value: 0x7f02001d
            public const int mtrl_fab_transformation_sheet_collapse_spec = 2130837533;
            
            // aapt resource value: 0x7f02001e
            public const int mtrl_fab_transformation_sheet_expand_spec = 2130837534;
            
            static Animator()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Animator()
            {
            }
        }
        
        public partial class Array
        {
            
            // aapt resource value: 0x7f030000
            public const int crypto_fingerprint_fallback_prefixes = 2130903040;
            
            // aapt resource value: 0x7f030001
            public const int hide_fingerprint_instantly_prefixes = 2130903041;
            
            static Array()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Array()
            {
            }
        }
    }
}
#pragma warning restore 1591
