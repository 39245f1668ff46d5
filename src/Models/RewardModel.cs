/*
 * A reward with an id, a description and a point cost.
 */
using System.ComponentModel;

namespace CalvaLio.Models
{
    /// <summary>
    /// Description and Cost are edited in place (DefineRewardPage), so they notify bound lists.
    /// </summary>
    public class RewardModel : INotifyPropertyChanged
    {
        private string _description;
        /// <summary>
        /// The cost is unsigned, so it cannot be negative, and 0 is allowed.
        /// </summary>
        private ulong _cost;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Id does not notify, so changing it later leaves bound views showing the old value.
        /// </summary>
        public int Id { get; set; }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                // Each set raises PropertyChanged, even when the value is unchanged.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Description)));
            }
        }

        public ulong Cost
        {
            get => _cost;
            set
            {
                _cost = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Cost)));
            }
        }
    }
}
