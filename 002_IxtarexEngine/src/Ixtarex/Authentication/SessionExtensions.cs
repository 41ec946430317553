using Ixtarex.OnlinePlatform;

namespace Ixtarex.Authentication
{
	public static class SessionExtensions
	{
		extension(Session session)
		{
			/// <summary>
			/// The silo that serves the session: the datacenter its federation talks to.
			/// </summary>
			public string Silo => session.Federation?.DatacenterName;
		}
	}
}
