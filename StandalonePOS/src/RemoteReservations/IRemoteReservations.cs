/*
 * Contract for a remote reservation link: whether it is active, whether its server is reachable,
 * and which system type it is.
 */
namespace StandalonePOS.RemoteReservations
{
	public interface IRemoteReservations
	{
		bool IsActive();
		bool CanAccessServer();
		RemoteResTypeEnum SystemType { get; }
	}

	public enum RemoteResTypeEnum
	{
		Semper = 0,
		NightsBridge = 1
	}
}
