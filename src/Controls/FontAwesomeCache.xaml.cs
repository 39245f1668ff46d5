using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Controls
{
    public partial class FontAwesomeCache : ContentView
    {
        public FontAwesomeCache()
        {
            // Loads the XAML layout; named children are null until this runs.
            InitializeComponent();
        }
    }
}
