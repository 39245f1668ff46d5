/*
 * A country row for pickers, holding its name, phone code, ISO code and phone format example, with
 * a selection flag that notifies bindings.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace CalvaLio.Models
{
    public class CountryModel : INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        public string PhoneCode { get; set; }
        public string IsoCode { get; set; }
        public string PhoneFormatExample { get; set; }
        /// <summary>
        /// Flag art is not part of the project, so this stays null.
        /// </summary>
        public ImageSource ImageSource { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Only IsSelected raises PropertyChanged; changing the other properties after
                // binding does not update bound views.
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }
}
