/*
 * A customer as listed: id, phone, name, points balance, and join and update dates kept as text.
 */
namespace CalvaLio.Models
{
    public class CustomerModel
    {
        public int Id { get; set; }
        public string Phone { get; set; }
        public string Name { get; set; }
        public ulong Points { get; set; }
        public string JoinDate { get; set; }
        public string LastUpdated { get; set; }
    }
}
