using System.Linq;

namespace CalvaLio.Pages.WelcomePages {
    
    
    public partial class TermsPage : Xamarin.Forms.ContentPage {
        
        public TermsPage() {
            this.InitializeComponent();
        }
        
        async void Close_Clicked(System.Object sender, System.EventArgs e)
        {
            var topModal = Navigation.ModalStack.LastOrDefault();

            // Pops only when this page is in the top modal's navigation stack; with no modal open,
            // or shown any other way, Close does nothing.
            if (topModal != null)
            {
                if (topModal.Navigation.NavigationStack.Contains(this))
                {
                    await Navigation.PopModalAsync();
                }
            }
        }
    }
}
