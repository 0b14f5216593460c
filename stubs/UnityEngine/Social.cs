// Stand-in for the Unity engine's Social API (UnityEngine.SocialPlatforms) (engine not rebuilt): the sign-in
// service is not rebuilt, so the local user never signs in and Authenticate answers false.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}
	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		// The form with a message answers as the plain one does.
		void Authenticate(Action<bool, string> callback) => Authenticate(ok => callback?.Invoke(ok, ok ? "" : "not signed in"));
	}
	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
	}

	class SignedOutUser : ILocalUser
	{
		public string userName => "";
		public string id => "";
		public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
	}
	class SignedOutPlatform : ISocialPlatform
	{
		public ILocalUser localUser { get; } = new SignedOutUser();
	}
}

namespace UnityEngine
{
	public static class Social
	{
		public static ISocialPlatform Active { get; set; } = new SignedOutPlatform();
		public static ILocalUser localUser => Active.localUser;
	}
}
