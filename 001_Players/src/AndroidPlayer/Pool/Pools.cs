/*
 * Creates static, process-wide pool instances. Each factory builds its view or drawable from the
 * context passed to Get.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using ZenraTix.DS.Droid.Common.Controls;
using MediaManager.Platforms.Android.Video;

namespace AndroidPlayer.Pool;

public static class Pools
{
    public static ImageViewPool ImageViewPool = new ImageViewPool(c => new ImageView(c));
    public static TextViewPool TextViewPool = new TextViewPool(c => new TextView(c));
    public static TypefacePool TypefacePool = new TypefacePool();

    public static ViewPool ViewPool = new ViewPool(c => new View(c));
    /// <summary>
    /// The starting LeftRight gradient holds two zero colours. GradientDrawablePool.Get replaces
    /// them for rect and circle.
    /// </summary>
    public static GradientDrawablePool GradientDrawablePool = new GradientDrawablePool(c => new GradientDrawable(GradientDrawable.Orientation.LeftRight, new int[2]));

    public static ExoVideoPool VideoViewPool = new ExoVideoPool();
}
