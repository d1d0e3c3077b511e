using Android.App;
using Android.Content;

namespace Players.Shared
{
	static class Alert
	{
		public static Activity CurrentActivity { get; set; }

		public static void AlertError(string text)
		{
			ShowAlert(CurrentActivity, "Error", text);
		}

		/// <summary>
		/// Shows a dialog with an OK button on the UI thread.
		/// </summary>
		public static void ShowAlert(this Context context, string title, string message)
		{
			Helpers.RunOnUIThread(() => new AlertDialog.Builder(context).SetTitle(title).SetMessage(message).SetPositiveButton("OK", (s, e) => { }).Show());
		}
	}
}
