/*
 * One line of a customer's points history, with the change shown as text in its own colour.
 */
using Xamarin.Forms;

namespace CalvaLio.Models
{
    public class CustomerTransactionModel
    {
        public int Id { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string AdjustedBy { get; set; }
        public string Change { get; set; }
        public Color ChangeColor { get; set; }
    }
}
