using System;
using System.Globalization;
using System.Net.Http;
using Ixtarex.OnlinePlatform;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A tracking hit: a GET to a page of the marketing site (the launch page, or the redirect
	/// page for links), its query made of the facts that each Add method names, read from the
	/// application and the device.
	/// </summary>
	public class HitsFedRequestMessage : FedRequestMessage
	{
		private readonly World world;

		public HitsFedRequestMessage(World world, string marketingUrl, string directory)
			: base(null, HttpMethod.Get, marketingUrl.TrimEnd('/') + "/" + directory, null)
		{
			this.world = world;
		}

		private static GameApplication Application => GameApplication.Instance;

		private void Add(string name, object value)
		{
			Parameters[name] = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
		}

		public void AddGame() => Add("game", Application.GameCode);

		public void AddCountry() => Add("country", Application.Country);

		public void AddLanguage() => Add("lg", Application.LanguageCode);

		public void AddIgpVersion() => Add("igp_rev", GameApplication.IgpVersion);

		public void AddDevice() => Add("device", Application.Device);

		public void AddFirmware() => Add("os", Application.Firmware);

		public void AddUniqueDeviceIdentifier() => Add("udid", Application.DeviceId);

		public void AddInstallDate() => Add("install_date", Application.InstallDate);

		public void AddGVersion() => Add("gv", Application.Version);

		public void AddVersion() => Add("ver", Application.Version);

		public void AddGameVersion() => Add("game_ver", Application.Version);

		public void AddJailBroken() => Add("jb", Application.JailBroken ? 1 : 0);

		public void AddDeviceDate() => Add("d", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));

		public void AddIdfa() => Add("idfa", Application.Idfa);

		public void AddIdfv() => Add("idfv", Application.Idfv);

		public void AddIdfaOptout() => Add("idfa_optout", Application.IdfaOptout ? 1 : 0);

		/// <summary>
		/// Marks a hit sent when the game comes back to the foreground.
		/// </summary>
		public void AddResume() => Add("resume", 1);

		/// <summary>
		/// The launches and resumes whose hits could not be sent (see TrackingHitsComponent).
		/// </summary>
		public void AddOfflineLaunches() => Add("offline", world.GetLocalStorage()?.Get("hitOfflineDateS", "") ?? "");

		public void AddOperator() => Add("op", Application.Operator);

		public void AddPP() => Add("pp", Application.Pid);

		public void AddPromotedGame(string promotedGame) => Add("game", promotedGame);

		public void AddClientId() => Add("client_id", Application.ClientId);

		public void AddCtg(string ctg) => Add("ctg", ctg);

		public void AddAge() => Add("age", Application.Age);

		public void AddGender() => Add("gender", Application.Gender);

		public void AddFrom() => Add("from", Application.Game);

		public void AddType(string type) => Add("t", type);

		public void AddDecrypted() => Add("decrypted", 1);

		public void AddAndroidOS() => Add("android_os", Application.Firmware);

		public void AddAndroidUDID() => Add("android_udid", Application.AndroidUDID);

		public void AddAndroidHDIDFV() => Add("hdidfv", Application.AndroidHDIDFV);

		public void AddAndroidUID() => Add("uid", Application.AndroidUID);
	}
}
