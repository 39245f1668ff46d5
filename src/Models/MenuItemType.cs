/*
 * Lists the menu entries, Home through LogOut, with default values 0 to 7.
 */
namespace CalvaLio.Models
{
    public enum MenuItemType
    {
        Home,
        Profile,
        Rewards,
        TeamMembers,
        Sms,
        AllCustomers,
        Subscription,
        LogOut
    }
}
