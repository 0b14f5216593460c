// Stand-in for the Unity engine's platform services (engine not rebuilt): the legacy Network connection
// tester, the on-screen keyboard and the Android Java bridge. The stand-in runs on a desktop, so the
// keyboard is never up and there is no Java VM to call.
using System;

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

	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args) => throw new NotSupportedException("No Java VM: " + className + " exists only on Android");
		public T Call<T>(string methodName, params object[] args) => default;
		public T GetStatic<T>(string fieldName) => default;
		public T CallStatic<T>(string methodName, params object[] args) => default;
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
