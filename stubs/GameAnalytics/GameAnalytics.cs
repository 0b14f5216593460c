// Stand-in for the GameAnalytics SDK (an analytics service, not called): each event it is given is
// logged and kept in Events, in the order sent.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
	public enum GAResourceFlowType { Source, Sink }
	public enum GAErrorSeverity { Error }

	public static class GameAnalytics
	{
		static readonly List<string> s_events = new List<string>();

		// The events sent so far, as logged.
		public static IReadOnlyList<string> Events => s_events;

		public static void NewDesignEvent(string eventName) => Send("design " + eventName);
		public static void NewDesignEvent(string eventName, float eventValue) => Send("design " + eventName + " " + eventValue);
		public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) =>
			Send("resource " + flowType + " " + currency + " " + amount + " " + itemType + " " + itemId);
		public static void NewErrorEvent(GAErrorSeverity severity, string message) => Send("error " + severity + " " + message);

		static void Send(string e)
		{
			s_events.Add(e);
			Debug.Log("GameAnalytics: " + e);
		}
	}
}
