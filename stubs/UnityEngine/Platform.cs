// Stand-in for the Unity engine's platform services (engine not rebuilt): the legacy Network connection
// tester, the on-screen keyboard and the Android Java bridge. The stand-in runs on a desktop, so the
// keyboard is never up and the Java bridge knows only the few members the game reads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ConnectionTesterStatus { Error = -2, Undetermined = -1, PublicIPNoServerStarted = 4 }

	public static class Network
	{
		// No NAT test server is rebuilt: the answer follows the machine's reachability.
		public static ConnectionTesterStatus TestConnection() =>
			Application.internetReachability == NetworkReachability.NotReachable ? ConnectionTesterStatus.Error : ConnectionTesterStatus.PublicIPNoServerStarted;
	}

	public static class TouchScreenKeyboard
	{
		public static bool visible => false;
	}

	// The Java bridge of the stand-in device, which answers only what the game reads through it: the activity
	// (UnityPlayer.currentActivity), its content resolver, and Settings.Secure's "android_id", the device's id.
	// Any other Java class has no VM to run in.
	public class AndroidJavaObject
	{
		static readonly Dictionary<string, Func<object[], object>> s_members = new Dictionary<string, Func<object[], object>>
		{
			["com.unity3d.player.UnityPlayer.currentActivity"] = a => new AndroidJavaObject("android.app.Activity", null),
			["android.app.Activity.getContentResolver"] = a => new AndroidJavaObject("android.content.ContentResolver", null),
			["android.provider.Settings$Secure.getString"] = a => "android_id".Equals(a[1]) ? SystemInfo.deviceUniqueIdentifier : null,
		};
		readonly string m_class;

		// The objects the members hand back are made with no argument list (null) and not checked.
		public AndroidJavaObject(string className, params object[] args)
		{
			if (args != null && !s_members.Keys.Any(k => k.StartsWith(className + "."))) throw new NotSupportedException("No Java VM: " + className + " exists only on Android");
			m_class = className;
		}

		public T Call<T>(string methodName, params object[] args) => (T)s_members[m_class + "." + methodName](args);
		public T GetStatic<T>(string fieldName) => (T)s_members[m_class + "." + fieldName](null);
		public T CallStatic<T>(string methodName, params object[] args) => (T)s_members[m_class + "." + methodName](args);
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
