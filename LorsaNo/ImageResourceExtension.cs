using System;
using System.Reflection;
using Xamarin.Forms.Xaml;

namespace LorsaNo
{
    [Xamarin.Forms.ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
                return null;

            // Loaded from this class's assembly, so Source must be the full embedded resource
            // name, as in LorsaNo.Images.sync.png.
            return Xamarin.Forms.ImageSource.FromResource(Source, typeof(ImageResourceExtension).GetTypeInfo().Assembly);
        }
    }
}
