/*
 * Posts actions to Alert.CurrentActivity's UI thread; with no activity set, the action never runs.
 */
using System;

namespace Players.Shared
{
	static class Helpers
	{
		public static void RunOnUIThread(Action action)
		{
			Alert.CurrentActivity?.RunOnUiThread(action);
		}
	}
}
