/*
 * Code-behind for a XAML content view whose constructor only loads its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FontAwesomeCache : ContentView
    {
        public FontAwesomeCache()
        {
            InitializeComponent();
        }
    }
}
