/*
 * Supplies localized strings to XAML. The constructor picks a culture through the ILocalize
 * dependency service on iOS and Android. ProvideValue then looks up the Text key in the embedded
 * AppResources resource set for that culture.
 */
using JumpMatTablet.DependencyServices;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JumpMatTablet.MarkupExtensions
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        readonly System.Globalization.CultureInfo ci;
        const string ResourceId = "JumpMatTablet.Resx.AppResources";
        public TranslateExtension()
        {
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                // On other platforms ci stays null, and ResourceManager.GetString then uses the
                // current UI culture.
                ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {

            // A null key yields an empty string, and a key with no entry yields a visible
            // placeholder instead of null.
            if (Text == null)
                return "";
            ResourceManager resmgr = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);

            var translation = resmgr.GetString(Text, ci);
            if (translation == null)
            {
                translation = "MISSING TRANSLATION";
            }
            return translation;
        }
    }
}
