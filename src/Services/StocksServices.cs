/*
 * A class with no members, so it holds no state and no behavior.
 */
namespace myOrder.Services
{
    public class StocksServices
    {
    }
}
