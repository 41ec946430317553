namespace Ixtarex.Engine
{
	/// <summary>
	/// Which online connection a tracked connectivity event is about.
	/// </summary>
	public enum ConnectivityType
	{
		Federation,
		GameServer,
		Chat,
		Matchmaker
	}

	public enum ConnectivityStatus
	{
		Connected,
		Disconnected,
		Failed,
		Reconnected
	}
}
