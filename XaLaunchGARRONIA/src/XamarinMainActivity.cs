/*
 * Makes sure the game's data package is on the device, starts the game's modules and analytics,
 * and then hands control to the engine's main loop. OnCreate looks for the OBB in the standard obb
 * folder first. If it is absent and no developer Data folder exists, OnCreate copies the package
 * out of the APK's assets with InstallAPKAssetToSDCard. Tracking events from GameTrackingComponent
 * are turned into Facebook or AppsFlyer parameters, depending on each value's runtime type.
 * KeyboardListener watches the window's visible height and reports keyboard show and hide to
 * InputManager.
 */
using System;
using System.Linq;
using System.IO;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Com.Ixtarex.Android;

using Android.Graphics;
using System.Reflection;
using Game;
using Game.Analytics;
using UserInterface;

using Ixtarex.Engine;

namespace XaLaunchGARRONIA
{
	[Activity (
		Name = "com.ixtarex.android.XamarinMainActivity", 
		Label="@string/icon_label", 
		MainLauncher = true,
		ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Mcc |
			global::Android.Content.PM.ConfigChanges.Mnc |
			global::Android.Content.PM.ConfigChanges.Locale |
			global::Android.Content.PM.ConfigChanges.Touchscreen |
			global::Android.Content.PM.ConfigChanges.Keyboard |
			global::Android.Content.PM.ConfigChanges.KeyboardHidden |
			global::Android.Content.PM.ConfigChanges.Navigation |
			global::Android.Content.PM.ConfigChanges.Orientation |
			global::Android.Content.PM.ConfigChanges.ScreenLayout |
			global::Android.Content.PM.ConfigChanges.UiMode |
			global::Android.Content.PM.ConfigChanges.ScreenSize |
			global::Android.Content.PM.ConfigChanges.SmallestScreenSize |
			global::Android.Content.PM.ConfigChanges.Density |
			global::Android.Content.PM.ConfigChanges.LayoutDirection |
			global::Android.Content.PM.ConfigChanges.FontScale,
		LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop,
		Theme = "@style/Theme.acp.notitlebar.fullscreen", 
		ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait,
		ResizeableActivity = false,
		MultiProcess = false
    )]
    public class XamarinMainActivity : MainActivity
    {
		/// <summary>
		/// Created in OnCreate before TrackEventFacebook is subscribed, so that handler never runs
		/// with this field still null.
		/// </summary>
		Com.Facebook.Appevents.AppEventsLogger logger;
		
		/// <summary>
		/// Streams an APK asset to a file path in 1 MB chunks. If directory creation fails, the
		/// error is only logged and the copy is still attempted.
		/// </summary>
		public void InstallAPKAssetToSDCard (string assetFilename, string fileOut)
		{
			Android.Content.Res.AssetManager asm = Application.Assets;
			
			// An existing file is never overwritten or checked; a failed copy removes its partial
			// file so a later call copies again.
			if (!System.IO.File.Exists(fileOut))
			{
				// Counts copied bytes only for the closing log line.
				long length = 0;
				try
				{
					Console.WriteLine("Creating directory " + System.IO.Path.GetDirectoryName(fileOut));
					System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fileOut));
				}
				catch (Exception e)
				{
					Console.WriteLine("Something Went wrong creating dir " + System.IO.Path.GetDirectoryName(fileOut));
					Console.WriteLine("Exception " + e.Message + " : ");
					Console.WriteLine(e.StackTrace);
				}

				Console.WriteLine("Creating " + fileOut + " from asset " + assetFilename);
				try
				{
					int bufferSize = 1024 * 1024;
					using (BinaryReader ins = new BinaryReader(asm.Open(assetFilename)))
					{
						Console.WriteLine("Opened asset " + assetFilename);
						
						// FileMode.Create truncates any file that appeared since the existence
						// check.
						using (FileStream outs = new FileStream (fileOut, FileMode.Create))
						{
							using (BinaryWriter writer = new BinaryWriter (outs))
							{
								byte[] buffer = new byte[bufferSize];
								int readLenth = 0;
								// Read returns 0 at the end of the asset. The last chunk may be
								// short, so only readLenth bytes are written; a 2.5 MB asset is
								// written as 1 MB, 1 MB, then 0.5 MB.
								while ((readLenth = ins.Read(buffer,0,buffer.Length)) > 0)
								{
									writer.Write(buffer, 0, readLenth);
									length += readLenth;
								}
							}
						}
					}
					Console.WriteLine(string.Format("End copying {0} (size = {1} bytes)", fileOut, length));
				}
				catch (Exception e)
				{
					Console.WriteLine("Something Went wrong copying asset " + assetFilename + " to " + fileOut);
					Console.WriteLine("Exception " + e.Message + " : ");
					Console.WriteLine(e.StackTrace);
					try
					{
						// Removing the partial file keeps the existence check above from treating
						// a truncated copy as complete.
						System.IO.File.Delete(fileOut);
					}
					catch (Exception de)
					{
						Console.WriteLine("Could not remove partial file " + fileOut + " : " + de.Message);
					}
				}
			}
			else
			{
				Console.WriteLine("File " + fileOut + " already exists");
			}
		}
		
		public override void OnCreate(Bundle bundle)
		{
			// Get expected version of OBB
		    Android.Content.PM.PackageInfo packageInfo = Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Android.App.Application.Context.ApplicationContext.PackageName, 0);
		    // The version code is part of the expected name; version 42 of package p gives
		    // "main.42.p.obb".
		    int obbVersion = packageInfo.VersionCode;
            string ObbFilename = string.Format("main.{0}.{1}.obb", obbVersion, Application.PackageName);
			string appRootPath = "/sdcard/Android/data/" + Application.PackageName + "/files";
			string assetsDataFolder = "/sdcard/Android/data/" + Application.PackageName + "/files/Data";
			string vObbFile = "/sdcard/Android/obb/" + Application.PackageName + "/" + ObbFilename;
	
			// Checks run in order: the installed OBB, then a manually placed Data folder, then
			// extraction from the APK into the app's files folder.
			if (!File.Exists(vObbFile))
			{
				Console.WriteLine("Obb '" + vObbFile + "' not found on device, trying to extract it from FAT apk, this might fail if apk has no data or on some devices.");
				
				if (Directory.Exists(assetsDataFolder))
				{
					Console.WriteLine("Directory " + assetsDataFolder + " found on device, assuming you are a dev using manually installed data, all good !");
				}
				else
				{
					string QATestingConfigsFilename = "qaTestingConfigs.txt";
					// Like every call to InstallAPKAssetToSDCard, this copies only when the target
					// file does not exist yet.
					InstallAPKAssetToSDCard(QATestingConfigsFilename, appRootPath + "/" + QATestingConfigsFilename);
					string vTempObbFile = appRootPath + "/data.obb";
					// LastUpdateTime is in milliseconds since the Unix epoch. A copy written
					// before the last install or update is deleted so the next line extracts the
					// new APK's asset, since an existing file would otherwise be kept.
					if (File.Exists(vTempObbFile) && File.GetLastWriteTimeUtc(vTempObbFile) < DateTimeOffset.FromUnixTimeMilliseconds(packageInfo.LastUpdateTime).UtcDateTime)
					{
						try
						{
							File.Delete(vTempObbFile);
						}
						catch (Exception e)
						{
							Console.WriteLine("Could not remove old " + vTempObbFile + " : " + e.Message);
						}
					}
					InstallAPKAssetToSDCard(ObbFilename, vTempObbFile);
					
					// The alert only informs the user; startup continues either way.
					if(!File.Exists(vTempObbFile)) 
					{
						Console.WriteLine("Failed to install obb " + vTempObbFile + " from FAT apk and OBB is not installed ! !");
						
						Android.App.AlertDialog.Builder alert = new AlertDialog.Builder(this);
						alert.SetTitle("Missing Data");
						alert.SetMessage(ObbFilename + " not found !");
						alert.Create().Show();
					}
					else
					{
						Console.WriteLine("FAT OBB " + vTempObbFile + " found on device, all good !");
					}
				}
			}
			else
			{
				Console.WriteLine("File " + vObbFile + " found on device, all good !");
			}
			
			string[] args = new string[0];
			string launchArgs = Intent.GetStringExtra("phantomArgs");
			// launchArgs as a string "args0:args1:args2" can be used to send custom data to C#, normal behaviour : no args, string is null, args.length == 0
			if (launchArgs != null) args = launchArgs.Split(':');
			// A path two levels above MainLoop.Executable is always prepended, so "a:b" becomes
			// [that path, "a", "b"] and no arguments give a single element.
			args = Enumerable.Repeat(Path.Combine(MainLoop.Executable, "..", ".."), 1).Concat(args).ToArray();
			
			// typeof never yields null, so each check passes. Invoke with a null target needs
			// OnInitialize to be static and parameterless. The four modules start in this order,
			// before base.OnCreate.
			Type gameDLLType = typeof(Game.GameDll);
			if (gameDLLType != null)
			{
				System.Reflection.MethodInfo gameDllInitMethod = typeof(Game.GameDll).GetMethod("OnInitialize");
				if (gameDllInitMethod != null) gameDllInitMethod.Invoke(null, null);
			}
			
			Type userInterfaceDllType = typeof(UserInterface.UserInterfaceDll);
			if (userInterfaceDllType != null)
			{
				System.Reflection.MethodInfo uiDllInitMethod = typeof(UserInterface.UserInterfaceDll).GetMethod("OnInitialize");
				if (uiDllInitMethod != null) uiDllInitMethod.Invoke(null, null);
			}
			
			Type deltaDNADllType = typeof(Ixtarex.DeltaDNA.NativeDeltaDNADll);
			if (deltaDNADllType != null)
			{
				System.Reflection.MethodInfo deltaDNADllInitMethod = typeof(Ixtarex.DeltaDNA.NativeDeltaDNADll).GetMethod("OnInitialize");
				if (deltaDNADllInitMethod != null) deltaDNADllInitMethod.Invoke(null, null);
			}
			
			Type vssDllType = typeof(Ixtarex.VSS.NativeVSSFrameworkDll);
			if (vssDllType != null)
			{
				System.Reflection.MethodInfo vssDllInitMethod = typeof(Ixtarex.VSS.NativeVSSFrameworkDll).GetMethod("OnInitialize");
				if (vssDllInitMethod != null) vssDllInitMethod.Invoke(null, null);
			}
			
            Bundle xaBundle = new Bundle();
            // The base class receives a fresh empty Bundle, not the saved state passed in.
            base.OnCreate(xaBundle);
			
			// KeyboardListener reads the decor view's height when it is constructed, so its
			// threshold depends on the height at this moment.
			this.Window.DecorView.ViewTreeObserver.AddOnGlobalLayoutListener(new KeyboardListener(this));

			logger = Com.Facebook.Appevents.AppEventsLogger.NewLogger(this.BaseContext);
			GameTrackingComponent.EventTracked += TrackEventFacebook;
			GameTrackingComponent.FedIDChanged += TrackFedIDChanged;
			
			// Makes AppsFlyer wait for a customer user ID, which TrackFedIDChanged later supplies
			// through SetCustomerIdAndTrack.
			Com.Appsflyer.AppsFlyerLib.Instance.WaitForCustomerUserId(true);
			Com.Appsflyer.AppsFlyerLib.Instance.Init("YOUR_APPSFLYER_DEV_KEY", null);
			Com.Appsflyer.AppsFlyerLib.Instance.StartTracking(Application);
			
			// Called last, after data checks, module initialization and tracking hooks are in
			// place.
			MainLoop.Start(MainLoop.ModeType.AndroidXa, args, false);
        }
		

		/// <summary>
		/// Ignores EventArgs of any other type; each parameter is copied into a Bundle by
		/// AddBundleArgument.
		/// </summary>
		public void TrackEventFacebook(object sender, EventArgs args)
        {
            GameTrackingComponent.GameTrackingEventArgs eventArgs = args as GameTrackingComponent.GameTrackingEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            Bundle parameters = new Bundle();
            foreach (var param in eventArgs.EventParams)
            {
				 AddBundleArgument(parameters, param.Key, param.Value);
            }
			logger.LogEvent(eventArgs.EventName, parameters);
		}
		
		/// <summary>
		/// Types are matched exactly, and value must be non-null because GetType is called on it.
		/// Values of other types, such as long, are left out of the bundle.
		/// </summary>
		public void AddBundleArgument(Bundle bundle, String name, object value)
		{
			if (value.GetType() == typeof(int))
			{
				bundle.PutInt(name, (int)value);
			}
			else if (value.GetType() == typeof(string))
			{
				bundle.PutString(name, (string)value);
			}
			else if (value.GetType() == typeof(float))
			{
				bundle.PutFloat(name, (float)value);
			}
			else if (value.GetType() == typeof(double))
			{
				bundle.PutDouble(name, (double)value);
			}
			else if (value.GetType() == typeof(bool))
			{
				bundle.PutBoolean(name, (bool)value);
			}
		}

		/// <summary>
		/// Passes the same ID to both Facebook and AppsFlyer.
		/// </summary>
		public void TrackFedIDChanged(string fedID)
		{
			Com.Facebook.Appevents.AppEventsLogger.UserID = fedID;
			Com.Appsflyer.AppsFlyerLib.Instance.SetCustomerIdAndTrack(fedID, Application);
		}

		/// <summary>
		/// Implements the AppsFlyer conversion listener and only logs what each callback receives.
		/// </summary>
		public class AppsFlyerConversionDelegate: Java.Lang.Object, Com.Appsflyer.IAppsFlyerConversionListener
		{
			public AppsFlyerConversionDelegate() : base()
			{
				Console.WriteLine("AppsFlyerConversionDelegate called");
			}
	
			public void OnAppOpenAttribution(System.Collections.Generic.IDictionary<string, string> data)
			{
				Console.WriteLine("OnAppOpenAttribution = " + data.ToString());
			}
			
			public void OnAttributionFailure(string data)
			{
				Console.WriteLine("OnAttributionFailure = " + data);
			}
	
			public void OnInstallConversionDataLoaded(System.Collections.Generic.IDictionary<string, string> data)
			{
				foreach (var item in data)
				{
					Console.WriteLine(item.Key + " = " + item.Value);
				}
			}
			
			public void OnInstallConversionFailure(string data)
			{
				Console.WriteLine("OnInstallConversionFailure = " + data);
			}
		}
		
		/// <summary>
		/// Same filter as TrackEventFacebook, but parameters become Java objects in a dictionary
		/// for AppsFlyer.
		/// </summary>
		public void TrackEventAppsFlyer(object sender, EventArgs args)
        {
            GameTrackingComponent.GameTrackingEventArgs eventArgs = args as GameTrackingComponent.GameTrackingEventArgs;
            if (eventArgs == null)
            {
                return;
            }

			System.Collections.Generic.Dictionary<string, Java.Lang.Object>  e = new System.Collections.Generic.Dictionary<string, Java.Lang.Object>();
			
            foreach (var param in eventArgs.EventParams)
            {
				Java.Lang.Object javaObject = CreateJavaObject(param.Value);
				e.Add(param.Key, javaObject);
            }
			
			Com.Appsflyer.AppsFlyerLib.Instance.TrackEvent(BaseContext, eventArgs.EventName, e);
		}
		
		/// <summary>
		/// Boxes int, string, float and double into their Java counterparts. Any other type, bool
		/// included, yields null, and TrackEventAppsFlyer still adds that null to its dictionary.
		/// </summary>
		public Java.Lang.Object CreateJavaObject(object obj)
		{
			if (obj.GetType() == typeof(int))
			{
				return new Java.Lang.Integer((int)obj);
			}
			else if (obj.GetType() == typeof(string))
			{
				return new Java.Lang.String((string)obj);
			}
			else if (obj.GetType() == typeof(float))
			{
				return new Java.Lang.Float((float)obj);
			}
			else if (obj.GetType() == typeof(double))
			{
				return new Java.Lang.Double((double)obj);
			}
			
			return null;
		}
		
		/// <summary>
		/// Detects the soft keyboard by comparing the window's visible height between successive
		/// layout passes.
		/// </summary>
		public class KeyboardListener : Java.Lang.Object, global::Android.Views.ViewTreeObserver.IOnGlobalLayoutListener
		{
		    private View topView;
			private Activity activity;
		    private int lastVisibleHeight;
		    private int minThreshold;
		    private Rect visibleRect = new Rect();

		    public KeyboardListener(Activity activity)
		    {
				this.activity = activity;
				this.topView = activity.Window.DecorView;
				// One fifth of the view height; a 1920 px view gives 384 px.
				this.minThreshold = topView.Height / 5;
			}

		    public void OnGlobalLayout()
		    {
		        // Calculate height of kb parried by the game
		        topView.GetWindowVisibleDisplayFrame(visibleRect);
				int currentVisibleHeight = visibleRect.Height();

		        // The first layout pass only records a baseline height.
		        if (lastVisibleHeight != 0)
		        {
		            // With last 1800, current 1000 and threshold 384: 1800 > 1384, so a show is
		            // reported with keyboard height topView.Height - 1000. Changes no larger than
		            // the threshold report nothing.
		            if (lastVisibleHeight > currentVisibleHeight + minThreshold)
		            {
						InputManager.OnKeyboardWillShow (topView.Width, topView.Height, 0, currentVisibleHeight, topView.Width, topView.Height - currentVisibleHeight);
		            }
		            else if (lastVisibleHeight + minThreshold < currentVisibleHeight)
		            {
						// From 1000 back to 1800: 1384 < 1800, so a hide is reported with a
						// zero-sized keyboard rectangle.
						InputManager.OnKeyboardWillHide (topView.Width, topView.Height, 0, 0, 0, 0);
					}
		        }

		        // Updated on every pass, so each comparison is against the previous layout only.
		        lastVisibleHeight = currentVisibleHeight;
		    }
		}
    } // Activity
}
