/*
 * Runs Newtonsoft.Json work on thread-pool tasks. Deserializing returns default for blank text or
 * text starting with "<". Parse errors are rethrown with a short quote of the input.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Players.Shared
{
	public static class JsonSerializationExtensions
	{
		// Deserialize a json string
		public static Task<T> DeserializeJsonAsync<T>(this string json)
		{
			if (String.IsNullOrWhiteSpace(json))
				return System.Threading.Tasks.Task.FromResult<T>(default(T));
			if (json.StartsWith("<", StringComparison.Ordinal))
				return System.Threading.Tasks.Task.FromResult<T>(default(T));
			return System.Threading.Tasks.Task.Run<T>(
				delegate
				{
					try
					{
						return JsonConvert.DeserializeObject<T>(json);
					}
					catch (JsonReaderException e)
					{
						// Position 0:0 carries no line information, so the message quotes up to
						// the first 50 characters instead.
						if (e.LineNumber == 0 && e.LinePosition == 0)
							throw new Exception($"Couldn't parse json {json.Substring(0, Math.Min(json.Length, 50))}", e);

						// LineNumber is 1-based, hence the -1. Splitting on Environment.NewLine
						// matches only that line ending, so badLine stays empty when the reported
						// line lies beyond the split text.
						var lines = json.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
						var badLine = string.Empty;
						if (e.LineNumber > 0 && e.LineNumber <= lines.Length)
							badLine = lines[e.LineNumber - 1];

						// Unlike the branch above, this exception does not wrap e as its inner
						// exception.
						throw new Exception(
							$"Couldn't parse json around line {e.LineNumber}:{e.LinePosition}: '{badLine}'");
					}
				});
		}

		// Serialize an instance of type T to Json string
		public static Task<string> SerializeJsonAsync<T>(this T t)
		{
			return System.Threading.Tasks.Task.Run(delegate
			{
				return JsonConvert.SerializeObject(t);
			});
		}
	}
}
