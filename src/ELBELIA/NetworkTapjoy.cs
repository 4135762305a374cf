/*
 * Subclasses AdNetwork without adding members, so all its behavior is inherited unchanged.
 */
namespace ELBELIA
{
    public class NetworkTapjoy : AdNetwork
    {
        public NetworkTapjoy()
        {
        }
    }
}
