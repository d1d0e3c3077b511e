// Stand-in for Mono.Android's views and widgets: Android.Views (and .Animations), Android.Widget,
// Android.Graphics (and .Drawables), Android.Util, Android.Text, Android.Media. Views keep their
// state so the device can print them; animations run on the main looper in real time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Views;
using Android.Views.Animations;

namespace Android.Animation
{
    public class Animator : Java.Lang.Object { }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }

    public enum ComplexUnitType { Px = 0 }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text) { Text = text; }
        public string Text { get; }
    }
}

namespace Android.Media
{
    public enum MediaError { Unknown = 1 }

    public class MediaPlayer : Java.Lang.Object
    {
        public class ErrorEventArgs : EventArgs
        {
            public bool Handled { get; set; }
            public MediaError What { get; set; }
            public int Extra { get; set; }
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        static readonly Dictionary<string, uint> names = new Dictionary<string, uint>
        {
            ["black"] = 0xFF000000, ["darkgray"] = 0xFF444444, ["gray"] = 0xFF888888, ["lightgray"] = 0xFFCCCCCC,
            ["white"] = 0xFFFFFFFF, ["red"] = 0xFFFF0000, ["green"] = 0xFF00FF00, ["blue"] = 0xFF0000FF,
            ["yellow"] = 0xFFFFFF00, ["cyan"] = 0xFF00FFFF, ["magenta"] = 0xFFFF00FF, ["aqua"] = 0xFF00FFFF,
            ["fuchsia"] = 0xFFFF00FF, ["darkgrey"] = 0xFF444444, ["grey"] = 0xFF888888, ["lightgrey"] = 0xFFCCCCCC,
            ["lime"] = 0xFF00FF00, ["maroon"] = 0xFF800000, ["navy"] = 0xFF000080, ["olive"] = 0xFF808000,
            ["purple"] = 0xFF800080, ["silver"] = 0xFFC0C0C0, ["teal"] = 0xFF008080,
        };

        readonly int argb;
        public Color(int argb) { this.argb = argb; }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => argb;

        public static Color Orange => new Color(unchecked((int)0xFFFFA500));
        public static Color Transparent => new Color(0);

        public static Color Rgb(int r, int g, int b) => Argb(255, r, g, b);
        public static Color Argb(int a, int r, int g, int b) => new Color(a << 24 | (r & 255) << 16 | (g & 255) << 8 | b & 255);

        /// <summary>#RRGGBB, #AARRGGBB or a colour name Android knows; anything else throws.</summary>
        public static Color ParseColor(string colorString)
        {
            // Invalid hex digits throw FormatException from Convert, and an unknown name throws
            // ArgumentException here; Android's parseColor raises IllegalArgumentException for
            // both.
            if (colorString.StartsWith('#') && (colorString.Length == 7 || colorString.Length == 9))
            {
                var value = Convert.ToUInt32(colorString.Substring(1), 16);
                return new Color(unchecked((int)(colorString.Length == 7 ? value | 0xFF000000 : value)));
            }
            if (names.TryGetValue(colorString.ToLowerInvariant(), out var named))
                return new Color(unchecked((int)named));
            throw new ArgumentException("Unknown color: " + colorString);
        }

        public static explicit operator int(Color color) => color.argb;
        public override string ToString() => $"#{argb:X8}";
    }

    public enum TypefaceStyle { Normal = 0 }

    public class Typeface : Java.Lang.Object
    {
        internal string Asset { get; private set; }

        /// <summary>Fails, as Android does, when the asset is missing.</summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager assets, string path)
        {
            if (!File.Exists(assets.PathOf(path)))
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            return new Typeface { Asset = path };
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        public enum Config { Rgb565 }
        internal string File;
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public void Recycle() { }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
            public Bitmap.Config InPreferredConfig { get; set; }
            public bool InPurgeable { get; set; }
            public bool InInputShareable { get; set; }
            public int InSampleSize { get; set; }
        }

        /// <summary>Reads the size from a PNG or JPEG header; null for a missing or other file.</summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            // Only PNG and JPEG headers are read and no pixels are decoded, so a GIF, WebP or BMP
            // file gives null here though Android decodes it. InSampleSize is divided in as given,
            // while Android rounds it down to a power of two: 3 on a 1000-pixel-wide image gives
            // 333 here and 500 on Android.
            if (!System.IO.File.Exists(pathName)) return null;
            var b = System.IO.File.ReadAllBytes(pathName);
            int w = 0, h = 0;
            if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                w = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
                h = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
            }
            else if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                // JPEG: walk the segments to the first start-of-frame marker.
                for (var i = 2; i + 9 < b.Length; i += 2 + (b[i + 2] << 8 | b[i + 3]))
                {
                    if (b[i] != 0xFF) break;
                    if (b[i + 1] >= 0xC0 && b[i + 1] <= 0xC3)
                    {
                        h = b[i + 5] << 8 | b[i + 6];
                        w = b[i + 7] << 8 | b[i + 8];
                        break;
                    }
                }
            }
            if (w <= 0 || h <= 0) return null;
            var sample = Math.Max(1, opts?.InSampleSize ?? 1);
            if (opts != null)
            {
                opts.OutWidth = w / sample;
                opts.OutHeight = h / sample;
                if (opts.InJustDecodeBounds) return null;
            }
            return new Bitmap { File = pathName, Width = w / sample, Height = h / sample };
        }
    }
}

namespace Java.Lang
{
    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }

    public enum ShapeType { Rectangle = 0, Oval = 1 }

    public class GradientDrawable : Drawable
    {
        public enum Orientation { LeftRight }
        int[] colors;
        ShapeType shape;

        public GradientDrawable(Orientation orientation, int[] colors) { this.colors = colors; }
        public void SetColors(int[] colors) => this.colors = colors;
        public void SetShape(ShapeType shape) => this.shape = shape;
        /// <summary>
        /// The radii are ignored here; Android rounds the shape's corners with them.
        /// </summary>
        public void SetCornerRadii(float[] radii) { }
        public override string ToString() => $"{shape} {new Color(colors.FirstOrDefault())}";
    }
}

namespace Android.Views.Animations
{
    public interface IInterpolator { }
    public class AccelerateDecelerateInterpolator : IInterpolator { }
    public class AccelerateInterpolator : IInterpolator { }
    public class DecelerateInterpolator : IInterpolator { }

    /// <summary>
    /// Only the timing of AnimationEnd is modelled. The interpolator and fill flags are stored but
    /// unused, and nothing is drawn moving or fading, as it would be on Android.
    /// </summary>
    public class Animation : Java.Lang.Object
    {
        int run;
        bool running;
        public long StartOffset { get; set; }
        public long Duration { get; set; }
        public bool FillEnabled { get; set; }
        public bool FillAfter { get; set; }
        public bool FillBefore { get; set; }
        public IInterpolator Interpolator { get; set; }

        public class AnimationEndEventArgs : EventArgs { }
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        internal virtual long Length => StartOffset + Duration;

        /// <summary>Ends after the longest start offset plus duration, on the main looper.</summary>
        public void Start()
        {
            var current = ++run;
            running = true;
            Host.PostDelayed(() => { if (current == run) End(); }, Length);
        }

        /// <summary>Ends at once; Android raises AnimationEnd then too.</summary>
        public void Cancel()
        {
            run++;
            Host.RunOnUiThread(End);
        }

        void End()
        {
            if (!running) return;
            running = false;
            AnimationEnd?.Invoke(this, new AnimationEndEventArgs());
        }
    }

    public class AnimationSet : Animation
    {
        readonly List<Animation> animations = new List<Animation>();
        public AnimationSet(bool shareInterpolator) { }
        public void AddAnimation(Animation a) => animations.Add(a);
        public IList<Animation> Animations => animations;
        internal override long Length => StartOffset + animations.Select(a => a.Length).DefaultIfEmpty(Duration).Max();
    }

    public class TranslateAnimation : Animation
    {
        /// <summary>
        /// The deltas are dropped, as are the alphas of AlphaAnimation below; only StartOffset and
        /// Duration matter here.
        /// </summary>
        public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta) { }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha) { }
    }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum StatusBarVisibility { Visible = 0, Hidden = 1 }

    [Flags]
    public enum SystemUiFlags { LowProfile = 1, HideNavigation = 2, Fullscreen = 4, Immersive = 2048 }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 128, Fullscreen = 1024 }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new View(null);
        /// <summary>
        /// Ignores the flags, so neither KeepScreenOn nor Fullscreen has any effect here; Android
        /// applies them to the window.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags) { }
    }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// Always reports 1920 by 1080 pixels, whatever the screen; Android fills in the real size
        /// of the display.
        /// </summary>
        public void GetRealMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = 1920;
            outMetrics.HeightPixels = 1080;
        }
    }

    public class IWindowManager : Java.Lang.Object
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }
        public Color BackgroundColor { get; private set; }
        public bool Selected { get; set; }
        public float Rotation { get; set; }
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public float Alpha { get; set; } = 1;
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public Animations.Animation Animation { get; set; }

        public event EventHandler Click;
        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        public void SetBackgroundColor(Color color) => BackgroundColor = color;
        public void BringToFront() => Parent?.Raise(this);

        public void StartAnimation(Animations.Animation animation)
        {
            Animation = animation;
            animation.Start();
        }

        internal virtual View Find(int id) => Id == id ? this : null;

        internal virtual string Describe()
        {
            var text = "";
            if (Background != null) text += " shape " + Background;
            if (BackgroundColor.A != 0) text += " bg " + BackgroundColor;
            if (Animation != null) text += " animating";
            return text;
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();
        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => Children.Count;
        public View GetChildAt(int index) => Children[index];
        public void AddView(View child) => AddView(child, child.LayoutParameters);

        /// <summary>
        /// Sets the parent without checking for an old one, so a view can sit in two groups;
        /// Android throws IllegalStateException when the child already has a parent. AddView(child)
        /// also passes null straight through when the child has no layout params, where Android
        /// generates default ones.
        /// </summary>
        public void AddView(View child, LayoutParams layoutParams)
        {
            child.LayoutParameters = layoutParams;
            child.Parent = this;
            Children.Add(child);
        }

        public void RemoveAllViews()
        {
            Children.ForEach(c => c.Parent = null);
            Children.Clear();
        }

        internal void Raise(View child)
        {
            if (Children.Remove(child)) Children.Add(child);
        }

        internal override View Find(int id) => base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; private set; }
            public int TopMargin { get; private set; }

            /// <summary>
            /// Right and bottom are dropped; Android keeps all four margins.
            /// </summary>
            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
            }
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        string text;
        ToastLength length;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text, length = duration };

        public void Show()
        {
            Host.Log('I', "Toast", text);
            Host.RunOnUiThread(() => Host.Toasts.Add((text, DateTime.Now.AddSeconds(length == ToastLength.Long ? 3.5 : 2))));
        }
    }

    public enum LayoutRules { CenterInParent = 13 }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            /// <summary>
            /// The rule is ignored, so nothing is centred or placed here; Android's RelativeLayout
            /// positions the child by it.
            /// </summary>
            public void AddRule(LayoutRules verb) { }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public virtual string Text { get; set; } = "";
        public Typeface Typeface { get; set; }
        public Color TextColor { get; private set; }
        public float TextSize { get; private set; }

        public void SetTypeface(Typeface typeface, TypefaceStyle style) => Typeface = typeface;
        public void SetTextColor(Color color) => TextColor = color;
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) => TextSize = size;
        internal override string Describe() => $" \"{Text}\"" + base.Describe();
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public override string Text
        {
            get => base.Text;
            set
            {
                base.Text = value;
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(value));
            }
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public int Progress { get; set; }
        internal override string Describe() => $" {Progress}%";
    }

    public class ImageView : View
    {
        public enum ScaleType { CenterCrop }
        Bitmap bitmap;
        public ImageView(Context context) : base(context) { }
        public void SetImageBitmap(Bitmap bm) => bitmap = bm;
        /// <summary>
        /// Both setters ignore their argument; Android uses them to size and crop the image.
        /// </summary>
        public void SetAdjustViewBounds(bool adjustViewBounds) { }
        public void SetScaleType(ScaleType scaleType) { }
        internal override string Describe() => $" image={Path.GetFileName(bitmap?.File)} {bitmap?.Width}x{bitmap?.Height}" + base.Describe();
    }

    public class VideoView : View
    {
        string path;
        bool prepared;
        public VideoView(Context context) : base(context) { }
        public event EventHandler Prepared;
        public event EventHandler<Android.Media.MediaPlayer.ErrorEventArgs> Error;
        public bool IsPlaying { get; private set; }

        /// <summary>Prepares on the main looper: an MP4 file is prepared, anything else fails.</summary>
        public void SetVideoPath(string path)
        {
            this.path = path;
            prepared = false;
            Host.Post(() =>
            {
                if (Host.IsMp4(path))
                {
                    prepared = true;
                    Prepared?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    Error?.Invoke(this, new Android.Media.MediaPlayer.ErrorEventArgs { What = Android.Media.MediaError.Unknown, Extra = -1004 });
                }
            });
        }

        /// <summary>
        /// Plays only if preparation has already finished; Android's VideoView remembers a Start
        /// made earlier and begins playing once prepared, which never happens here.
        /// </summary>
        public void Start()
        {
            IsPlaying = prepared;
            Host.Log('I', "VideoView", (IsPlaying ? "playing " : "not prepared ") + path);
        }

        public void StopPlayback() => IsPlaying = false;
        internal override string Describe() => IsPlaying ? $" video={Path.GetFileName(path)} playing" : "";
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal abstract IEnumerable Rows { get; }
        /// <summary>
        /// Does nothing. ListView here reads the rows afresh whenever it is described, while on
        /// Android this call makes attached views refresh.
        /// </summary>
        public void NotifyDataSetChanged() { }
    }

    public class ArrayAdapter<T> : BaseAdapter
    {
        readonly IList<T> objects;
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { this.objects = objects; }
        internal override IEnumerable Rows => objects;
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(View view, int position) { View = view; Position = position; }
            public View View { get; }
            public int Position { get; }
        }
    }

    public class ListView : AdapterView
    {
        BaseAdapter adapter;
        readonly Dictionary<int, TextView> rows = new Dictionary<int, TextView>();
        public ListView(Context context) : base(context) { }
        public event EventHandler<ItemClickEventArgs> ItemClick;

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                rows.Clear();
            }
        }

        TextView Row(int position, object item)
        {
            if (!rows.TryGetValue(position, out var row))
                rows[position] = row = new TextView(Context);
            row.Text = item?.ToString();
            return row;
        }

        internal void Pick(int position)
        {
            var item = adapter.Rows.Cast<object>().ElementAt(position);
            ItemClick?.Invoke(this, new ItemClickEventArgs(Row(position, item), position));
        }

        internal override string Describe()
        {
            var text = "";
            var i = 0;
            foreach (var item in adapter?.Rows ?? Array.Empty<object>())
            {
                var row = Row(i, item);
                text += $"\n    [{i++}] {item}" + (row.BackgroundColor.A != 0 ? " (selected)" : "");
            }
            return text;
        }
    }
}
