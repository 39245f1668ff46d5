using CalvaLio.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FontAwesomeCache : ContentView
    {
        public FontAwesomeCache()
        {
            // Loads the markup layout; without it this view stays empty.
            InitializeComponent();
        }
    }
}
