/*
 * Ids for the setup, about and logout options; they sit above the range of CsPage ids.
 */
namespace myOrder.Models
{
    public enum CsGLobal
    {
        IdSetUp = 97,
        IdAbout = 98,
        IdLogout = 99,
    }
}
