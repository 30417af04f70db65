using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorriTec
{
    /// <summary>
    /// {local:ImageResource name.png} gives the embedded image App.EmbededImagePath + name
    /// (TorriTec.Images.name.png); null without a Source. Needs no service provider.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
                return null;

            return ImageSource.FromResource(App.EmbededImagePath + Source, typeof(ImageResourceExtension).GetTypeInfo().Assembly);
        }
    }
}
