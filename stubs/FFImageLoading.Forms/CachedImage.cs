// Stand-in for FFImageLoading.Forms (not served here): CachedImage is Xamarin.Forms' Image, which
// does the work; the caching options are kept but change nothing.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }
    }

    public class ImageSourceConverter : TypeConverter
    {
        public override bool CanConvertFrom(Type sourceType) => sourceType == typeof(string);

        public override object ConvertFromInvariantString(string value) =>
            new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString(value);
    }
}
