/*
 * Keeps one reward list that the whole app shares through the application class.
 */
using System.Collections.ObjectModel;
using CalvaLio.Models;
using Xamarin.Forms;

namespace CalvaLio
{
    public partial class App : Application
    {
        /// <summary>
        /// Static, so there is one list per process; it raises CollectionChanged on add or remove.
        /// </summary>
        public static ObservableCollection<RewardModel> Rewards = new ObservableCollection<RewardModel>();
    }
}
