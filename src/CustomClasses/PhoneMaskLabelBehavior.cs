/*
 * Keeps a label's text masked: the text is masked once when the behaviour is attached and again
 * whenever Text changes, using the entry behaviour's shared Mask.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace CalvaLio.CustomClasses
{
    /// <summary>
    /// Shows a label's phone number in the saved PhoneFormatExample, as PhoneMaskEntryBehavior.
    /// </summary>
    public class PhoneMaskLabelBehavior : Behavior<Label>
    {
        protected override void OnAttachedTo(Label label)
        {
            base.OnAttachedTo(label);
            label.PropertyChanged += OnPropertyChanged;
            Apply(label);
        }

        protected override void OnDetachingFrom(Label label)
        {
            label.PropertyChanged -= OnPropertyChanged;
            base.OnDetachingFrom(label);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Label.TextProperty.PropertyName)
                Apply((Label)sender);
        }

        private static void Apply(Label label)
        {
            var masked = PhoneMaskEntryBehavior.Mask(label.Text);
            // Writing back only when the text differs ends the cycle: the write raises Text's
            // change again, but masked text masks to itself.
            if (masked != label.Text)
                label.Text = masked;
        }
    }
}
