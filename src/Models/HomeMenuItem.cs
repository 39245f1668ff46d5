/*
 * A menu entry: the page it opens, its title, whether it shows a star, and a highlight colour.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace CalvaLio.Models
{
    public class HomeMenuItem : INotifyPropertyChanged
    {
        /// <summary>
        /// It starts transparent, meaning no highlight, and it is the only property that raises
        /// PropertyChanged.
        /// </summary>
        private Color _selectedColor = Color.Transparent;

        public event PropertyChangedEventHandler PropertyChanged;

        public MenuItemType Id { get; set; }
        public string Title { get; set; }
        public bool ShowStar { get; set; }

        public Color SelectedColor
        {
            get => _selectedColor;
            set
            {
                _selectedColor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedColor)));
            }
        }
    }
}
