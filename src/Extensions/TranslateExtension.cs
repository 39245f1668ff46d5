/*
 * Lets XAML ask for translated text. The lookup runs once, when the XAML is loaded, so a later
 * culture change does not update the text.
 */
using System;
using CalvaLio.CustomClasses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Extensions
{
    /// <summary>
    /// {extensions:Translate Key} or {extensions:Translate Text=Key}: the AppResources text for Key.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        public TranslateExtension()
        {
        }

        public TranslateExtension(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // An unknown key yields null, so the target property receives null.
            return Utility.Translate(Text);
        }
    }
}
