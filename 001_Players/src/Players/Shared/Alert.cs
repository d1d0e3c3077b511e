using Android.App;
using Android.Content;

namespace Players.Shared
{
	static class Alert
	{
		public static Activity CurrentActivity { get; set; }

		/// <summary>
		/// Body is empty, so calling it shows nothing.
		/// </summary>
		public static void AlertError(string text)
		{
		}

		public static void ShowAlert(this Context context, string title, string message)
		{
		}
	}
}
