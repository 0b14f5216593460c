// Stand-in for the Google Play Games sign-in plug-in (a sign-in service, not called): Activate makes it
// the engine's social platform, and its local user is never signed in, so sign-in answers false.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesLocalUser : ILocalUser
	{
		public string userName => "";
		public string id => "";
		public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
		public void Authenticate(Action<bool, string> callback) => callback?.Invoke(false, "Not signed in to Google Play Games");
	}

	public class PlayGamesPlatform : ISocialPlatform
	{
		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();
		public ILocalUser localUser { get; } = new PlayGamesLocalUser();

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}
	}
}
