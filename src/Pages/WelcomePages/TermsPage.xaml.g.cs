#pragma warning disable 1591

using System.Linq;

namespace CalvaLio.Pages.WelcomePages {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("/Users/developer/Desktop/git/CalvaLio/CalvaLio/CalvaLio/Pages/WelcomePages/" +
        "TermsPage.xaml")]
    public class TermsPage : global::Xamarin.Forms.ContentPage {
        
        public TermsPage() {
            this.InitializeComponent();
        }
        
        async void Close_Clicked(System.Object sender, System.EventArgs e)
        {
            var topModal = Navigation.ModalStack.LastOrDefault();

            if (topModal != null)
            {
                if (topModal.Navigation.NavigationStack.Contains(this))
                {
                    await Navigation.PopModalAsync();
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(TermsPage));
        }
    }
}
#pragma warning restore 1591
