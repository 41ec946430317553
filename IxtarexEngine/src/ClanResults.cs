using Ixtarex.OnlinePlatform;

namespace Ixtarex.Engine
{
	/// <summary>
	/// How a clan operation ended.
	/// </summary>
	public enum ClanOperationResult
	{
		Success,
		Failed,
		/// <summary>
		/// The client is not connected to the server that runs clan operations.
		/// </summary>
		NotConnected,
		/// <summary>
		/// Asked again before the cache expired.
		/// </summary>
		TooManyReload,
		BlankName,
		NameTooShort,
		InvalidCategory,
		SessionIsNull,
		ServiceOrComponentIsNull,
		ProfanityCheckFailed,
		ClanWithSameNameExists,
		NotFound,
		/// <summary>
		/// The join request waits for the clan owner's answer.
		/// </summary>
		WaitingRequestApproval,
		MaximumNumberOfClansAttained,
		MaximumNumberOfMembersAttained
	}

	/// <summary>
	/// A clan looked up, with how the lookup ended.
	/// </summary>
	public class GetClanResult
	{
		/// <summary>
		/// A new failed result without a clan.
		/// </summary>
		public static GetClanResult Default => new GetClanResult { Result = ClanOperationResult.Failed };

		public ClanOperationResult Result { get; set; }

		public Clan Clan { get; set; }
	}

	/// <summary>
	/// A join request answered, with how the answer ended.
	/// </summary>
	public class ClanRequestResult
	{
		public ClanOperationResult Result { get; set; }

		public SocialRequestObject Request { get; set; }
	}

	/// <summary>
	/// The checks made before a clan is created or changed, with the name, category and
	/// description to use.
	/// </summary>
	public class PreConditionsResult
	{
		public ClanOperationResult Result { get; set; }

		public string Name { get; set; }

		public string Category { get; set; }

		public string Description { get; set; }
	}
}
