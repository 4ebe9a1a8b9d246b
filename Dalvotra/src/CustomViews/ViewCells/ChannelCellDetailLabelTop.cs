/*
 * Defines four label presets for channel list cells, each a SizableFontLabel whose constructor
 * only sets layout options and a font size factor. The two detail labels use factor 1.15 and
 * differ only in vertical anchoring. The two secondary caption labels use factor .75 with the
 * default named size.
 */
using Dalvotra.CustomViews.Components;
using Xamarin.Forms;
namespace Dalvotra.CustomViews.ViewCells
{
    public class ChannelCellDetailLabelTop : SizableFontLabel
    {
        public ChannelCellDetailLabelTop()
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            VerticalOptions = LayoutOptions.StartAndExpand;
            FontSizeFactor = 1.15;
        }
    }

	public class ChannelCellDetailLabelBottom : SizableFontLabel
	{
		public ChannelCellDetailLabelBottom()
		{
			HorizontalOptions = LayoutOptions.CenterAndExpand;
			VerticalOptions = LayoutOptions.EndAndExpand;
            
            FontSizeFactor = 1.15;
		}
	}

	public class ChannelCellSecondaryLabelTop : SizableFontLabel
	{
		public ChannelCellSecondaryLabelTop()
		{
            // The -5 bottom margin, named size and factor are the same as in
            // ChannelCellSecondaryLabelBottom; only VerticalOptions differs between the two
            // caption presets.
            Margin = new Thickness(0, 0, 0, -5);
			NamedFontSize = NamedSize.Default;
			FontSizeFactor = .75;
			HorizontalOptions = LayoutOptions.CenterAndExpand;
			VerticalOptions = LayoutOptions.Start;
		}
	}

	public class ChannelCellSecondaryLabelBottom : SizableFontLabel
	{
		public ChannelCellSecondaryLabelBottom()
		{
            Margin = new Thickness(0, 0, 0, -5);
			NamedFontSize = NamedSize.Default;
			FontSizeFactor = .75;
			HorizontalOptions = LayoutOptions.CenterAndExpand;
			VerticalOptions = LayoutOptions.CenterAndExpand;
		}
	}
}
