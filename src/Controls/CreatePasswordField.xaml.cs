using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreatePasswordField : ContentView
    {
        public CreatePasswordField()
        {
            InitializeComponent();
        }

        public string Placeholder
        {
            get => PasswordEntry.Placeholder;
            set => PasswordEntry.Placeholder = value;
        }

        /// <summary>
        /// When true, the password rules stay hidden until the entry is first focused, then fade in.
        /// </summary>
        public bool Animation
        {
            get => !RulesLabel.IsVisible;
            set => RulesLabel.IsVisible = !value;
        }

        void PasswordEntry_Focused(object sender, FocusEventArgs e)
        {
            if (RulesLabel.IsVisible) return;
            RulesLabel.Opacity = 0;
            RulesLabel.IsVisible = true;
            RulesLabel.FadeTo(1, 250);
        }

        public string GetPassword() => PasswordEntry.Text ?? string.Empty;

        /// <summary>
        /// The rules shown under the entry: at least 8 characters, with a letter and a digit.
        /// </summary>
        public bool IsValidPassword()
        {
            string password = GetPassword();
            return password.Length >= 8 && password.Any(char.IsLetter) && password.Any(char.IsDigit);
        }

        public void ClearPassword() => PasswordEntry.Text = string.Empty;
    }
}
