#pragma warning disable 1591

// The rest of Resource that no designer piece declares: the Styleable arrays that Resource.3's static
// constructor assigns, and the layouts and mipmaps that MainActivity and CustomMapRenderer use.
namespace Dalvotra.Droid
{
    public partial class Resource
    {
        public partial class Styleable
        {
            public static int[] ActionBar;
            public static int[] ActionBarLayout;
            public static int[] ActionMenuItemView;
            public static int[] ActionMenuView;
            public static int[] ActionMode;
            public static int[] ActivityChooserView;
            public static int[] AlertDialog;
            public static int[] AnimatedStateListDrawableCompat;
            public static int[] AnimatedStateListDrawableItem;
            public static int[] AnimatedStateListDrawableTransition;
            public static int[] AppBarLayout;
            public static int[] AppBarLayoutStates;
            public static int[] AppBarLayout_Layout;
            public static int[] AppCompatImageView;
            public static int[] AppCompatSeekBar;
            public static int[] AppCompatTextHelper;
            public static int[] AppCompatTextView;
            public static int[] AppCompatTheme;
            public static int[] BottomAppBar;
            public static int[] BottomNavigationView;
            public static int[] BottomSheetBehavior_Layout;
            public static int[] ButtonBarLayout;
            public static int[] CardView;
            public static int[] Chip;
            public static int[] ChipGroup;
            public static int[] CirclePageIndicator;
            public static int[] CollapsingToolbarLayout;
            public static int[] CollapsingToolbarLayout_Layout;
            public static int[] ColorStateListItem;
            public static int[] CompoundButton;
            public static int[] CoordinatorLayout;
            public static int[] CoordinatorLayout_Layout;
            public static int[] DesignTheme;
            public static int[] DrawableStates;
            public static int[] DrawerArrowToggle;
            public static int[] FloatingActionButton;
            public static int[] FloatingActionButton_Behavior_Layout;
            public static int[] FlowLayout;
            public static int[] FontFamily;
            public static int[] FontFamilyFont;
            public static int[] ForegroundLinearLayout;
            public static int[] Fragment;
            public static int[] FragmentContainerView;
            public static int[] GradientColor;
            public static int[] GradientColorItem;
            public static int[] ItemsViewRendererTheme;
            public static int[] lbBaseCardView;
            public static int[] lbBaseCardView_Layout;
            public static int[] lbBaseGridView;
            public static int[] lbDatePicker;
            public static int[] lbHorizontalGridView;
            public static int[] lbImageCardView;
            public static int[] lbPlaybackControlsActionIcons;
            public static int[] lbResizingTextView;
            public static int[] lbSearchOrbView;
            public static int[] lbSlide;
            public static int[] lbTimePicker;
            public static int[] lbVerticalGridView;
            public static int[] LeanbackGuidedStepTheme;
            public static int[] LeanbackOnboardingTheme;
            public static int[] LeanbackTheme;
            public static int[] LinearLayoutCompat;
            public static int[] LinearLayoutCompat_Layout;
            public static int[] ListPopupWindow;
            public static int[] LoadingImageView;
            public static int[] MapAttrs;
            public static int[] MaterialButton;
            public static int[] MaterialCardView;
            public static int[] MaterialComponentsTheme;
            public static int[] MediaRouteButton;
            public static int[] MenuGroup;
            public static int[] MenuItem;
            public static int[] MenuView;
            public static int[] NavigationView;
            public static int[] PagingIndicator;
            public static int[] PopupWindow;
            public static int[] PopupWindowBackgroundState;
            public static int[] ProgressWheel;
            public static int[] RecycleListView;
            public static int[] RecyclerView;
            public static int[] ScrimInsetsFrameLayout;
            public static int[] ScrollingViewBehavior_Layout;
            public static int[] SearchView;
            public static int[] SfCarousel;
            public static int[] SfCheckBox;
            public static int[] SfCircularGauge;
            public static int[] SfDigitalGauge;
            public static int[] SfLinearGauge;
            public static int[] SfRangeSlider;
            public static int[] SfSegmentedControl;
            public static int[] SignInButton;
            public static int[] Snackbar;
            public static int[] SnackbarLayout;
            public static int[] Spinner;
            public static int[] StateListDrawable;
            public static int[] StateListDrawableItem;
            public static int[] SwitchCompat;
            public static int[] TabItem;
            public static int[] TabLayout;
            public static int[] TextAppearance;
            public static int[] TextInputLayout;
            public static int[] ThemeEnforcement;
            public static int[] Toolbar;
            public static int[] View;
            public static int[] ViewBackgroundHelper;
            public static int[] ViewPagerIndicator;
            public static int[] ViewStubCompat;
        }

        public partial class Layout
        {
            public const int Tabbar = 2131492864;
            public const int Toolbar = 2131492865;
        }

        public partial class Mipmap
        {
            public const int custom_pin_you = 2131558400;
            public const int signal_level_high = 2131558401;
            public const int signal_level_low = 2131558402;
            public const int signal_level_medium = 2131558403;
            public const int signal_level_none = 2131558404;
        }
    }
}
