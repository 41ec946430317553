using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	/// <summary>
	/// What the engine knows of the device it runs on. The platform follows the host: the Android
	/// launcher mode is Android whatever the machine, otherwise the operating system. Identifiers
	/// that only another platform has (the iOS advertising ids on Android, the Android ids
	/// elsewhere) are empty.
	/// </summary>
	public static class PlatformInfo
	{
		public enum PlatformType
		{
			Unknown,
			Windows,
			Linux,
			OSX,
			Android,
			iOS
		}

		public static PlatformType CurrentPlatform
		{
			get
			{
				if (MainLoop.GetMode() == MainLoop.ModeType.AndroidXa)
				{
					return PlatformType.Android;
				}
				if (MainLoop.GetMode() == MainLoop.ModeType.iOS)
				{
					return PlatformType.iOS;
				}
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				{
					return PlatformType.Windows;
				}
				if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
				{
					return PlatformType.OSX;
				}
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
				{
					return PlatformType.Linux;
				}
				return PlatformType.Unknown;
			}
		}

		/// <summary>
		/// The key of the game definition's per-device tables: "android", "ios", "windows",
		/// "linux", "osx".
		/// </summary>
		public static string GetDeviceType()
		{
			return CurrentPlatform.ToString().ToLowerInvariant();
		}

		public static string DeviceModel => Environment.MachineName;

		public static string Firmware => RuntimeInformation.OSDescription;

		public static string Operator => "";

		public static bool JailBroken => false;

		public static string Idfa => "";

		public static bool IdfaOptout => true;

		public static string Idfv => "";

		public static string GetHDIDFV()
		{
			return "";
		}

		/// <summary>
		/// The Android id; on other platforms a stable id of the machine (its first network
		/// address), so that anonymous logins of the same machine match.
		/// </summary>
		public static string GetAndroidID()
		{
			return MacAddress.Replace(":", "").ToLowerInvariant();
		}

		public static string GetSerial()
		{
			return "";
		}

		/// <summary>
		/// The address of the first network interface that has one, as "AA:BB:CC:DD:EE:FF"; empty
		/// without one.
		/// </summary>
		public static string MacAddress
		{
			get
			{
				try
				{
					PhysicalAddress address = NetworkInterface.GetAllNetworkInterfaces()
						.Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
						.Select(x => x.GetPhysicalAddress())
						.FirstOrDefault(x => x.GetAddressBytes().Length == 6);
					return address == null ? "" : string.Join(":", address.GetAddressBytes().Select(x => x.ToString("X2")));
				}
				catch (NetworkInformationException)
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Platform, model and firmware on one line, for logs and tracking.
		/// </summary>
		public static string AllGlfInfo => $"platform={CurrentPlatform};model={DeviceModel};firmware={Firmware}";
	}
}
