/*
 * View helpers for the presentation screens: a Task that completes when an AnimationSet ends,
 * pooled release of child views, and bitmap loading sized to a target with a periodic forced
 * collection. Image views from LoadImageFromFile come from ImageViewPool, and
 * RemoveAllViewsAndCache returns them there when their container is emptied.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Net;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidPlayer.Helper;
using static AndroidPlayer.Pool.Pools;
using Serilog;

namespace AndroidPlayer.Helper
{
    public static class AnimationExtensions
    {
        /// <summary>
        /// The handler is attached before Start so an immediate end is not missed. It removes
        /// itself so a reused set can't complete an old task. The task never completes if
        /// AnimationEnd never fires.
        /// </summary>
        public static Task StartAsync(this AnimationSet set)
        {
            var tcs = new TaskCompletionSource<bool>();

            EventHandler<Animation.AnimationEndEventArgs> handler = null;
            handler = (sender, e) =>
            {
                set.AnimationEnd -= handler;
                tcs.TrySetResult(true);
            };

            set.AnimationEnd += handler;

            set.Start();

            return tcs.Task;
        }

    }

    public static class Helpers
    {
        private static int _gcCount;

        public static void RemoveAllViewsAndCache(this ViewGroup group)
        {
            if (group.ChildCount == 0)
            {
                return;
            }

            // Buttons and edit fields are TextViews, so they also go to the TextView pool. Nested
            // groups are emptied but are not pooled themselves.
            for (var i = 0; i < group.ChildCount; i++)
            {
                var child = group.GetChildAt(i);

                if (child is ImageView imageView)
                {
                    ImageViewPool.Release(imageView);
                }
                else if (child is TextView textView)
                {
                    TextViewPool.Release(textView);
                }
                else if (child is ViewGroup viewGroup)
                {
                    RemoveAllViewsAndCache(viewGroup);
                }
            }

            // Detaches every child, including views that went to no pool.
            group.RemoveAllViews();
        }
       

        /// <summary>
        /// The first decode reads only the bounds. The bitmap is halved only when it is more than
        /// twice the target size on both axes; for example, a 4000x3000 image into 1920x1080 uses
        /// sample size 2. Returns null when the file can't be decoded or memory runs out.
        /// </summary>
        public static ImageView LoadImageFromFile(this string url, int w, int h)
        {
            try
            {
                var activity = Players.Shared.Alert.CurrentActivity;

                TryGC();

                var options = new BitmapFactory.Options { InJustDecodeBounds = true };
                BitmapFactory.DecodeFile(Players.Shared.DownloadService.GetImagePath(url), options);

                int inSampleSize = 1;

                if (options.OutWidth / 2 > w && options.OutHeight / 2 > h)
                {
                    inSampleSize = 2;
                }

                // Rgb565 stores 2 bytes per pixel instead of 4, so a 1920x1080 bitmap takes about
                // 4 MB.
                var resizedOptions = new BitmapFactory.Options
                {
                    InPreferredConfig = Bitmap.Config.Rgb565,
                    InPurgeable = true,
                    InInputShareable = true,
                    InSampleSize = inSampleSize
                };

                var bitmap = BitmapFactory.DecodeFile(Players.Shared.DownloadService.GetImagePath(url), resizedOptions);
                if (bitmap == null)
                {
                    return null;
                }

                var imageView = ImageViewPool.Get(activity, bitmap);

                imageView.SetAdjustViewBounds(true);
                imageView.SetScaleType(ImageView.ScaleType.CenterCrop);

                return imageView;
            }
            catch (Java.Lang.OutOfMemoryError e)
            {
                Log.Error(e, "Out of memory exception on loading image for presentation from file");
                TryGC();
                return null;
            }
        }

        /// <summary>
        /// Forces both a Java and a .NET collection on every 21st call. The count climbs from 0 to
        /// 20, and the call that finds 20 collects and resets it.
        /// </summary>
        public static void TryGC()
        {
            if (_gcCount == 20)
            {
                Java.Lang.JavaSystem.Gc();
                System.GC.Collect();
                _gcCount = 0;
            }
            else
            {
                _gcCount++;
            }
        }
    }
}
