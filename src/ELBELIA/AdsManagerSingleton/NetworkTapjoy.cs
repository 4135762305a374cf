/*
 * Declares a network subclass with only an empty constructor.
 */
namespace ELBELIA.AdsManagerSingleton
{
	public class NetworkTapjoy : AdNetwork
	{
		public NetworkTapjoy()
		{
		}
	}
}
