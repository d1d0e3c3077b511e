/*
 * Downloads playlist media into img and video folders under CacheService.CachePath.
 * DownloadScheduleData flattens schedule items and presentation images into two deduplicated lists
 * and passes them to TryDownload. TryDownload appends them to shared queues, and one loop at a
 * time walks those queues, images before videos. Each file goes through DownloadImage or
 * DownloadVideo, which keep one task per URI, then streams into a "~" temp file with CopyStream
 * and renames it when complete. CancelDownloads cancels the shared token and clears the per-URI
 * memo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Players.Shared.Api;

namespace Players.Shared
{
    /// <summary>
    /// Per-file progress built by CopyStream. TotalSize is the length CopyStream settled on, which
    /// can be a fixed guess, and Percentage is relative to it.
    /// </summary>
    public struct DownloadProgressInfo
    {
        public long Percentage { get; set; }
        public long DownloadedSize { get; set; }

        public long TotalSize { get; set; }

        public TimeSpan DownloadTime { get; set; }
	}

	public static class DownloadService
	{
		/// <summary>
		/// Shared by downloads until CancelDownloads replaces it. CopyStream checks it between
		/// chunks.
		/// </summary>
		private static CancellationTokenSource cts = new CancellationTokenSource();
		/// <summary>
		/// images and videos each map a MediaUri to its download task, so repeated requests for one
		/// URI share a single download.
		/// </summary>
		private static Dictionary<string, System.Threading.Tasks.Task> images =
			new Dictionary<string, System.Threading.Tasks.Task>();
		private static Dictionary<string, System.Threading.Tasks.Task> videos =
			new Dictionary<string, System.Threading.Tasks.Task>();

		public static string CachePath
		{
			get { return CacheService.CachePath; }
		}
		public static HttpClient Client { get; set; }
		/// <summary>
		/// Runs once before first use. IsFileDownloaded lists these folders with
		/// Directory.GetFiles, which throws if a folder is missing.
		/// </summary>
		static DownloadService()
		{
			Client = new HttpClient();

            var img = Path.Combine(CachePath, "img");
			if (!Directory.Exists(img)) Directory.CreateDirectory(img);
					
			var video = Path.Combine(CachePath, "video");
			if (!Directory.Exists(video)) Directory.CreateDirectory(video);
			
		}
		

		/// <summary>
		/// Only the last segment of mediaUri names the cached file, so x/clip.mp4 and y/clip.mp4
		/// both map to video/clip.mp4.
		/// </summary>
		public static string GetVideoPath(string mediaUri)
		{
			return Path.Combine(CachePath, "video", Path.GetFileName(mediaUri));
		}
		public static string GetImagePath(string mediaUri)
		{
			return Path.Combine(CachePath, "img", Path.GetFileName(mediaUri));
		}

		/// <summary>
		/// A blank URI gives an already completed task. Otherwise the first call starts
		/// DownloadImageFile and stores its task, finished or not. Later calls get that same task
		/// until CancelDownloads clears the memo, so a progress passed on a later call is ignored.
		/// </summary>
		public static System.Threading.Tasks.Task DownloadImage(PlaylistCacheMediaItem item,
			IProgress<DownloadProgressInfo> progress = null)
		{
			var uri = item.MediaUri;
			if (string.IsNullOrWhiteSpace(uri)) return System.Threading.Tasks.Task.CompletedTask;
			if (images.TryGetValue(uri, out System.Threading.Tasks.Task task)) return task;

			task = DownloadImageFile(item, progress);
			images.Add(uri, task);
			return task;
		}
		/// <summary>
		/// Same memo logic as DownloadImage, against the videos map.
		/// </summary>
		public static System.Threading.Tasks.Task DownloadVideo(PlaylistCacheMediaItem item,
			IProgress<DownloadProgressInfo> progress = null)
		{
			var uri = item.MediaUri;
			if (string.IsNullOrWhiteSpace(uri)) return System.Threading.Tasks.Task.CompletedTask;
			if (videos.TryGetValue(uri, out System.Threading.Tasks.Task task)) return task;

			task = DownloadVideoFile(item, progress);
			videos.Add(uri, task);

			return task;
		}

		private static async System.Threading.Tasks.Task DownloadImageFile(PlaylistCacheMediaItem item,
			IProgress<DownloadProgressInfo> progress = null)
		{
			var uri = item.MediaUri;

			var sw = new Stopwatch();
			sw.Start();

			var img = System.IO.Path.Combine(CachePath, "img");
			if (!Directory.Exists(img))
				Directory.CreateDirectory(img);

			// Data goes to the "~" name and is renamed only after the copy ends, so a partial file
			// never sits under the final name that the downloaded checks look for.
			var tempname = Path.Combine(img, "~" + Path.GetFileName(uri));
			var filename = Path.Combine(img, Path.GetFileName(uri));
			try
			{
				// An existing final file ends the task with no request and no progress report.
				var isDownloaded = IsFileDownloaded(filename, "img");
				if (isDownloaded)
				{
					Serilog.Log.Debug("Skipping download of {Path}", filename);
					return;
				}
				using (var stream = await Client.GetStreamAsync(uri))
				using (var fs = File.Create(tempname))
				{
					// cts.Token is read only after the stream arrives, so a CancelDownloads during
					// GetStreamAsync leaves this copy on the new token.
					await CopyStream(stream, fs, item.Size, progress, cts.Token);
				}
				sw.Stop();

				Serilog.Log.Information("Downloaded {Temp} moving to {File} after {Time} ms", tempname, filename,
					sw.ElapsedMilliseconds);
				File.Move(tempname, filename);
				CacheService.OnMediaDownloaded(item);
			}
			catch (OperationCanceledException) { }
			catch (Exception ex)
			{
				// Other failures delete the temp file and are logged, including an error status,
				// which GetStreamAsync throws on. The task still completes without fault and stays
				// memoized, so later calls for this URI do not retry until CancelDownloads.
				sw.Stop();
				File.Delete(tempname);
				Serilog.Log.Error(ex, "Error downloading image");
			}
		}

		/// <summary>
		/// Mirrors DownloadImageFile step for step, using the video folder and log text.
		/// </summary>
		private static async System.Threading.Tasks.Task DownloadVideoFile(PlaylistCacheMediaItem item,
			IProgress<DownloadProgressInfo> progress = null)
		{
			var uri = item.MediaUri;

			var sw = new Stopwatch();
			sw.Start();

			var video = System.IO.Path.Combine(CachePath, "video");
			if (!Directory.Exists(video))
				Directory.CreateDirectory(video);

			var tempname = Path.Combine(video, "~" + Path.GetFileName(uri));
			var filename = Path.Combine(video, Path.GetFileName(uri));
			try
			{
				var isDownloaded = IsFileDownloaded(filename, "video");
				if (isDownloaded)
				{
					Serilog.Log.Debug("Skipping download of {Path}", filename);
					return;
				}
				using (var stream = await Client.GetStreamAsync(uri))
				using (var fs = File.Create(tempname))
				{
					await CopyStream(stream, fs, item.Size, progress, cts.Token);
				}
				sw.Stop();

				Serilog.Log.Information("Downloaded {Temp} moving to {File} after {Time} ms", tempname, filename,
					sw.ElapsedMilliseconds);
				File.Move(tempname, filename);
				CacheService.OnMediaDownloaded(item);
			}
			catch (OperationCanceledException) { }
			catch (Exception ex)
			{
				sw.Stop();
				File.Delete(tempname);
				Serilog.Log.Error(ex, "Error downloading video");
			}
		}

		/// <summary>
		/// Compares full paths as exact, case-sensitive strings, so filename must be built as
		/// Path.Combine(CachePath, directory, name), as the callers do.
		/// </summary>
		public static bool IsFileDownloaded(string filename, string directory)
		{
			return Directory.GetFiles(System.IO.Path.Combine(CachePath, directory)).Any(file => file == filename);
		}

		public static async Task<long> EstimateDownloadSize(string uri, string folder)
		{
			var path = System.IO.Path.Combine(CachePath, folder);
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);

			var filename = Path.Combine(path, Path.GetFileName(uri));

			try
			{
				// Returns 0 on any error, or when the length is not sent.
				var isDownloaded = IsFileDownloaded(filename, folder);
				if (isDownloaded)
					return 0;

				// ResponseHeadersRead returns once the headers arrive, so the body is not fetched.
				// A non-success status throws, and the catch turns that into 0.
				using (var response = await Client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead))
					return response.EnsureSuccessStatusCode().Content.Headers.ContentLength ?? 0;
			}
			catch { return 0; }
		}

		/// <summary>
		/// Copies in 8 KB chunks until a read returns 0, reporting after each write and once more
		/// at 100 when the stream ends.
		/// </summary>
		public static async System.Threading.Tasks.Task CopyStream(Stream input, Stream output,
			long length, IProgress<DownloadProgressInfo> progress = null,
			CancellationToken ct = default(CancellationToken))
		{
			var start = DateTime.Now;

			var buffer = new byte[8192];
			var total = 0L;
			// With length 20000 and chunks of 8192, 8192 and 3616 bytes, it reports 40, 81 and
			// 100. Percentage is not capped, so a stream longer than the chosen total reports
			// above 100.
			var totalLength = length > 0
				? length
				: (input.CanSeek ? input.Length : 100000000);

			while (true)
			{
				int len = await input.ReadAsync(buffer, 0, buffer.Length);
				if (len <= 0)
					break;
				// The token is checked only between steps. ReadAsync and WriteAsync are not given
				// it, so a stalled read runs on.
				ct.ThrowIfCancellationRequested();
				await output.WriteAsync(buffer, 0, len);
				ct.ThrowIfCancellationRequested();
				total += len;
				progress?.Report(new DownloadProgressInfo()
				{
					Percentage = (int)(100 * total / totalLength),
					DownloadedSize = total,
					TotalSize = totalLength,
					DownloadTime = DateTime.Now - start,
				});
			}
			progress?.Report(new DownloadProgressInfo()
			{
				Percentage = 100,
				DownloadedSize = total,
				TotalSize = totalLength,
				DownloadTime = DateTime.Now - start,
			});
			Serilog.Log.Verbose("Stream copied {Total}", total);
		}

		public static async System.Threading.Tasks.Task DownloadScheduleData(Api.SchedulesForChannel schedule,
			IProgress<long> progress = null, IDownloadInfo<string> info = null,
			IProgress<DownloadProgressInfo> fileProgress = null)
		{
			try
			{
				// Image and video items are collected, and the images of presentation items.
				if (schedule?.Items == null)
					return;

				List<PlaylistCacheMediaItem> img = new List<PlaylistCacheMediaItem>();
				List<PlaylistCacheMediaItem> vid = new List<PlaylistCacheMediaItem>();
				foreach (var item in schedule.Items)
				{
					if (item?.PlaylistCacheData?.Items?.Any() != true)
						continue;

					foreach (var i in item.PlaylistCacheData.Items)
						switch (i.Type)
						{
							case MediaItemType.Image:
								img.Add(i);
								break;
							case MediaItemType.Video:
								vid.Add(i);
								break;
							case MediaItemType.Presentation:
								// Meta is parsed with ColorJsonConverter, and a null Meta parses
								// as "{}" and adds no images. Item types other than these three
								// are ignored.
								img.AddRange(PresentationImages(Newtonsoft.Json.JsonConvert.DeserializeObject<PresentationData>(i.Meta ?? "{}", new ColorJsonConverter())));
								break;
						}
				}

				// A URI used by several items is queued once: [a, b, a] becomes [a, b].
				img = Filter(img);
				vid = Filter(vid);

				if (img.Any() || vid.Any())
					await TryDownload(img, vid, progress, info, fileProgress);

			}
			catch (Exception ex)
			{
				// Errors, including invalid Meta JSON, end here, so the returned task completes
				// normally either way.
				Serilog.Log.Error(ex, "Error on DownloadScheduleData");
				return;
			}

		}

		/// <summary>
		/// Only one caller runs the loop at a time. Others append their items and return at once,
		/// before those items are fetched. The running loop picks the items up because it rereads
		/// the counts on each pass.
		/// </summary>
		public static async System.Threading.Tasks.Task TryDownload(
			List<PlaylistCacheMediaItem> images,
			List<PlaylistCacheMediaItem> videos,
			IProgress<long> progress = null,
			IDownloadInfo<string> info = null,
			IProgress<DownloadProgressInfo> fileProgress = null)
		{
			lock (_lock)
			{

				foreach (var image in images)
				{
					if (!_images.Any(x => x.MediaUri == image.MediaUri))
						_images.Add(image);
				}

				foreach (var video in videos)
				{
					if (!_videos.Any(x => x.MediaUri == video.MediaUri))
						_videos.Add(video);
				}

				if (_isDownloading)
					return;

				_isDownloading = true;
			}

			// Nothing in this class removes queue entries, so each new loop walks both queues from
			// index 0. Earlier items get their memoized task or the file-exists skip.
			var current = 0;
			var i = 0;
			var j = 0;
			var ic = 0;
			var iv = 0;

			var total = 0;
			try
			{
				while (true)
				{
					PlaylistCacheMediaItem img = null;
					PlaylistCacheMediaItem vid = null;

					lock (_lock)
					{
						ic = _images.Count;
						iv = _videos.Count;
						total = ic + iv;

						if (i < _images.Count)
							img = _images[i];
					}

					// Images always go first: an image appended while videos are downloading is
					// taken before the next video.
					if (img != null)
					{
						info?.SendInfo($"Downloading image {img.Name} {i + 1}/{ic}");
						await DownloadImage(img, fileProgress);
						// total is the current queue size, so with 3 items the reports are 33, 66
						// and 100. The figure can drop when new items arrive.
						progress?.Report(++current * 100 / total);
						i++;
						continue;
					}

					lock (_lock)
					{
						if (j < _videos.Count)
							vid = _videos[j];
					}

					if (vid == null)
						break;

					info?.SendInfo($"Downloading video {vid.Name} {j + 1}/{iv}");
					await DownloadVideo(vid, fileProgress);
					progress?.Report(++current * 100 / total);
					j++;
				}
			}
			finally
			{
				// Reset even when a download throws, so later callers can start the loop again.
				lock (_lock)
					_isDownloading = false;
			}
		}

		/// <summary>
		/// Downloads the presentation's image objects and its background image, so
		/// PresentationBuilder finds them in the image cache.
		/// </summary>
		public static async System.Threading.Tasks.Task DownloadPresentationData(PresentationData presentationData)
		{
			// Downloads run one after another, without progress, through the DownloadImage memo.
			foreach (var image in PresentationImages(presentationData))
				await DownloadImage(image);
		}

		/// <summary>
		/// The presentation's image objects and its background image, each once.
		/// </summary>
		private static IEnumerable<PlaylistCacheMediaItem> PresentationImages(PresentationData presentationData)
		{
			// A null presentation or null objects leaves only the background. A null background is
			// appended and then dropped by the blank filter. Distinct compares src strings
			// exactly, and Size is not assigned on the new items.
			return (presentationData?.objects ?? Array.Empty<PresentationObject>())
				.Where(x => x?.type == "image")
				.Select(x => x.src)
				.Append(presentationData?.backgroundImage?.src)
				.Where(x => !string.IsNullOrWhiteSpace(x))
				.Distinct()
				.Select(src => new PlaylistCacheMediaItem { MediaUri = src, Name = Path.GetFileName(src) });
		}

		/// <summary>
		/// Checks the final path, so a "~" temp file still being written does not count.
		/// </summary>
		internal static bool IsVideoDownloaded(string uri)
		{
			return !string.IsNullOrWhiteSpace(uri) && File.Exists(GetVideoPath(uri));
		}

		internal static bool IsImageDownloaded(string uri)
		{
			return !string.IsNullOrWhiteSpace(uri) && File.Exists(GetImagePath(uri));
		}

		public static void CancelDownloads()
		{
			// Cancelling before the swap lets copies holding the old token see it. Clearing the
			// memo makes later calls start new tasks, while _images and _videos stay as they are.
			cts?.Cancel();
			cts = new CancellationTokenSource();

			images.Clear();
			videos.Clear();
		}
		#region Private

		/// <summary>
		/// Drops nulls and keeps the first item per MediaUri in list order; items with a null
		/// MediaUri group together, so one of them survives.
		/// </summary>
		private static List<PlaylistCacheMediaItem> Filter(
			List<PlaylistCacheMediaItem> items)
		{
			return items
				.Where(x => x != null)
				.GroupBy(x => x.MediaUri)
				.Select(x => x.First())
				.ToList();
		}

		/// <summary>
		/// _lock guards _images, _videos and _isDownloading, which TryDownload reads and changes
		/// together.
		/// </summary>
		private static object _lock = new object();
		private static List<PlaylistCacheMediaItem> _images = new List<PlaylistCacheMediaItem>();
		private static List<PlaylistCacheMediaItem> _videos = new List<PlaylistCacheMediaItem>();

		private static bool _isDownloading = false;
		#endregion
	}
}
