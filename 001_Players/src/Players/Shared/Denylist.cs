/*
 * Keeps a list of strings stored as a JSON array in a file under the user's Personal folder. The
 * list is loaded once, when the Denylist type is first used, and the whole file is rewritten after
 * each add or remove. CacheInfo and CacheService list, size and delete the downloaded files in the
 * "img" and "video" subfolders of that same Personal folder. ClearCache cancels downloads before
 * it deletes anything.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Players.Shared
{
    public static class Denylist
    {
        /// <summary>
        /// Never null once the static constructor has run. It starts empty and is replaced only by
        /// a list read from the file.
        /// </summary>
        private static List<string> _items;

        /// <summary>
        /// Exposes the live list rather than a copy, so readers see later AddItem and RemoveItem
        /// changes.
        /// </summary>
        public static IReadOnlyList<string> Items => _items;

        static Denylist()
        {
            _items = new List<string>();

            try
            {
                // With no file yet, the list stays empty and nothing is created until the first
                // Save.
                if (!File.Exists(FilePath)) return;

                using var stream = new StreamReader(FilePath);
                var json = stream.ReadToEnd();
                // A file that holds the JSON literal null deserializes to null, so the fallback
                // keeps _items non-null. Read or parse errors are caught below and leave the empty
                // list from above.
                _items = JsonConvert.DeserializeObject<List<string>>(json) ?? new List<string>();
            }
            catch { }
        }
        /// <summary>
        /// Recomputed on each access from the current Personal folder path.
        /// </summary>
        public static string FilePath
        {
            get
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                return Path.Combine(folder, "Lantetec", "denylist.txt");
            }
        }

        /// <summary>
        /// Duplicates are allowed, and every call rewrites the whole file.
        /// </summary>
        public static void AddItem(string item)
        {
            _items.Add(item);
            Save();
        }

        public static void RemoveItem(string item)
        {
            // List.Remove drops only the first matching entry and returns false when none matches.
            // Save runs either way.
            _items.Remove(item);
            Save();
        }

        /// <summary>
        /// Overwrites the file with the full list. An error is passed to e.Log, and the in-memory
        /// change is kept even when the write failed.
        /// </summary>
        private static void Save()
        {
            try
            {
                using var stream = new StreamWriter(FilePath);
                var json = JsonConvert.SerializeObject(_items);
                stream.Write(json);
                stream.Flush();
            }
            catch (Exception e)
            {
                e.Log();
            }
        }
    }


    /// <summary>
    /// GetCacheInfo passes lazy Select queries here, so the sizes in each entry are read from disk
    /// each time a sequence is enumerated.
    /// </summary>
    public sealed class CacheInfo
    {
        public CacheInfo (IEnumerable<string> images, IEnumerable<string> videos)
        {
            Images = images;
            Videos = videos;
        }
        public IEnumerable<string> Images { get; }
        public IEnumerable<string> Videos { get; }
    }

    public static class CacheService
    {
        /// <summary>
        /// The cache root is the Personal folder itself, and media sits in its "img" and "video"
        /// subfolders.
        /// </summary>
        public static string CachePath
        {
            get
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                return folder;
            }
        }

        public static CacheInfo GetCacheInfo()
        {
            // The download service makes these folders; the cache can be looked at before it ran.
            Directory.CreateDirectory(Path.Combine(CachePath, "img"));
            Directory.CreateDirectory(Path.Combine(CachePath, "video"));
            // Each entry reads like "img/a.jpg - 12KB": the relative name plus the size from
            // FormatFileSize.
            var images = Directory.GetFiles(Path.Combine(CachePath, "img")).Select(file => $"img/{Path.GetFileName(file)} - {FormatFileSize(new FileInfo(file).Length)}");
            var videos = Directory.GetFiles(Path.Combine(CachePath, "video")).Select(file => $"video/{Path.GetFileName(file)} - {FormatFileSize(new FileInfo(file).Length)}");
            return new CacheInfo(images, videos);
        }

        public static void OnMediaDownloaded (Api.PlaylistCacheMediaItem item)
        {
        }

        /// <summary>
        /// Uses integer division, so values are truncated, not rounded. For example, 1023 gives
        /// "1023B", 1536 gives "1KB", and 5,000,000 / 1024 / 1024 gives "4MB". The GB limit
        /// 1024*1024*1024 still fits in an int.
        /// </summary>
        public static string FormatFileSize(long length)
        {
            if (length < 1024)
                return String.Format("{0}B", length);
            else if (length < 1024 * 1024)
                return String.Format("{0}KB", length / 1024);
            else if (length < 1024 * 1024 * 1024)
                return String.Format("{0}MB", length / 1024 / 1024);
            return String.Format("{0}GB", length / 1024 / 1024 / 1024);
        }

        public static async Task ClearCache()
        {
            // Downloads are cancelled first so no new files land in the folders while they are
            // being emptied.
            DownloadService.CancelDownloads();
            await Task.Yield();
            // Union drops duplicate paths. If either folder is missing, Directory.GetFiles throws
            // before any file is deleted, while GetCacheInfo creates both folders.
            foreach (var file in Directory.GetFiles(Path.Combine(CachePath, "img")).Union(Directory.GetFiles(Path.Combine(CachePath, "video"))))
            {
                try
                {
                    // A file that can't be deleted, for example one still in use, is skipped and
                    // the loop goes on.
                    File.Delete(file);
                }
                catch { }
            }
        }
    }
}
