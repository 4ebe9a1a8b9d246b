/*
 * Holds a bindable collection of ChannelCarouselItem objects and logs to the console whenever a
 * different collection is assigned. Its default value is a fresh one-item collection with an image
 * from an embedded resource.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.ViewCells
{
    public class ChannelImageList : BindableObject
    {
        /// <summary>
        /// defaultValueCreator runs per instance, so each ChannelImageList gets its own default
        /// collection instead of sharing one. The mode defaults to TwoWay.
        /// </summary>
        public static readonly BindableProperty BoundChannelImagesProperty =
            BindableProperty.Create(propertyName: "ChannelImages",
                //Property type
                 returnType: typeof(ObservableCollection<ChannelCarouselItem>),
                //declaring type
                 declaringType: typeof(ChannelImageList),
                //Default value
                 defaultValueCreator: bindable => new ObservableCollection<ChannelCarouselItem>() { 
                 new ChannelCarouselItem{source = ImageSource.FromResource("Dalvotra.images.abc.png") } } ,
                //Default binding model
                 defaultBindingMode: BindingMode.TwoWay,
                //Validate value delegate
                 validateValue: null,
                //Property changed delegate
                 propertyChanged: HandleValueChange
             );

        public ObservableCollection<ChannelCarouselItem> ChannelImages
        {
            get { return (ObservableCollection<ChannelCarouselItem>)GetValue(BoundChannelImagesProperty); }
            set { SetValue(BoundChannelImagesProperty, value); }
        }

        /// <summary>
        /// Runs only when the property is set to a different collection. Adding items to or
        /// removing them from the existing ObservableCollection does not reach this handler.
        /// </summary>
        public static void HandleValueChange(BindableObject bindable, object oldValue, object newValue)
        {
            Console.WriteLine("IMAG GDJF:LSDJ:LSKJDF:LKJd Binding Value changed");
        }

       
    }
}
