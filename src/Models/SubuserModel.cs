/*
 * A subuser: id, name and username.
 */
namespace CalvaLio.Models
{
    public class SubuserModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Username { get; set; }
    }
}
