/*
 * Lays a slide out on a RelativeLayout and prepares its animations. The first Add clears the root,
 * fits a 16:9 or 9:16 box into the display and centres it with margins. It then adds the
 * background and derives canvas-to-pixel scales. The second Add turns each object into a pooled or
 * loaded view, places it with CreateInitialTransform, and stores its entry and exit animations in
 * the StoryBoard. A ref offset carries the entry's delay plus duration into the exit's start time.
 * Nothing moves until StoryBoard.RunAnimation is called after Add.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidPlayer.Helper;
using AndroidPlayer.Pool;
using Players.Shared.Api;
using System;
using System.Collections.Generic;
using RelativeLayout = Android.Widget.RelativeLayout;
using Animation = Android.Views.Animations.Animation;

namespace AndroidPlayer
{
    internal static class PresentationBuilder
    {
        public static void Add(StoryBoard sb, PresentationData presentationData, DisplayMetrics m, RelativeLayout root)
        {
            Helpers.RemoveAllViewsAndCache(root);

            float nativeratio = 0.0f;
            int width = 0;
            int height = 0;

            // Square or wider slides get a 16:9 box and taller ones a 9:16 box. nativeratio is the
            // largest unit that fits both display sides. On a 1920x1200 display a landscape slide
            // gives min(120, 133.3) = 120, so the box is 1920x1080.
            if (presentationData.dimensions.width >= presentationData.dimensions.height)
            {
                nativeratio = Math.Min(m.WidthPixels / 16.0f, m.HeightPixels / 9.0f);
                width = (int)(16 * nativeratio);
                height = (int)(9 * nativeratio);
            }
            else
            {
                // On a 1080x1920 display a portrait slide gives min(120, 120) = 120, so the box is
                // 1080x1920.
                nativeratio = Math.Min(m.WidthPixels / 9.0f, m.HeightPixels / 16.0f);
                width = (int)(9 * nativeratio);
                height = (int)(16 * nativeratio);
            }

            // root must already carry layout parameters here, because these writes touch the
            // existing object before it is replaced below.
            root.LayoutParameters.Width = width;
            root.LayoutParameters.Height = height;
            RelativeLayout.LayoutParams rateLL = new(width, height);
            // The left and top margins split the unused display space evenly. In the 1920x1200
            // example they are (0, 60).
            rateLL.SetMargins(
                (int)((m.WidthPixels - width) / 2.0f),
                (int)((m.HeightPixels - height) / 2.0f),
                0, 0);
            root.LayoutParameters = rateLL;

            root.SetBackgroundColor(presentationData.background);

            // If a background image is given but fails to load, the slide is laid out on its
            // background colour.
            if (presentationData.backgroundImage?.src != null)
            {
                var image = Helpers.LoadImageFromFile(presentationData.backgroundImage.src, width, height);
                if (image != null)
                {
                    // The background is added before any object, so objects added later are drawn
                    // over it.
                    root.AddView(image, new RelativeLayout.LayoutParams(width, height));
                }
            }

            // Objects are authored on a 1920x1080 canvas (1080x1920 for a portrait slide), so this
            // maps them into the box.
            var portrait = width < height;
            // For a 1280x720 box, xscale = 1280/1920 and yscale = 720/1080, both about 0.667. Box
            // sizes are truncated to ints, so the two scales can differ slightly.
            Add(sb,
                width / (portrait ? 1080.0f : 1920.0f),
                height / (portrait ? 1920.0f : 1080.0f),
                presentationData.objects, root);
        }

        /// <summary>
        /// Each object becomes at most one view. Types other than rect, circle, image, text and
        /// i-text add nothing, and neither do images with a blank src. Views are added in
        /// enumeration order, so later objects are drawn above earlier ones. xscale and yscale
        /// convert canvas units to pixels for size, position and slide distance.
        /// </summary>
        public static void Add(StoryBoard sb, double xscale, double yscale, IEnumerable<PresentationObject> objects, RelativeLayout root)
        {
            foreach (PresentationObject o in objects)
            {
                View? element = null;

                switch (o.type)
                {
                    case "rect":
                        {
                            // Two equal colours make the gradient drawable a flat fill of o.fill.
                            int[] initcolorlist = new int[] { (int)o.fill, (int)o.fill, };
                            // Drawables and views come from the shared static pools and are built
                            // with the application context, not with root's context.
                            GradientDrawable shape = Pools.GradientDrawablePool.Get(Android.App.Application.Context, o.type, initcolorlist);
                            element = Pools.ViewPool.Get(Android.App.Application.Context);
                            element.Background = shape;
                            break;
                        }
                    case "circle":
                        {
                            int[] initcolorlist = new int[] { (int)o.fill, (int)o.fill, };
                            GradientDrawable shape = Pools.GradientDrawablePool.Get(Android.App.Application.Context, o.type, initcolorlist);
                            element = Pools.ViewPool.Get(Android.App.Application.Context);
                            element.Background = shape;
                            break;
                        }
                    case "image":
                        {
                            // A blank source leaves element null, so the object is skipped.
                            if (string.IsNullOrWhiteSpace(o.src))
                            {
                                break;
                            }

                            // The bitmap is requested at the object's on-screen size. If the
                            // loader returns null, element stays null and nothing is added.
                            var image = Helpers.LoadImageFromFile(o.src, (int)(o.width * o.scaleX * xscale), (int)(o.height * o.scaleY * yscale));
                            element = image;
                            break;
                        }
                    case "i-text":
                    case "text":
                        {
                            // A pooled text view may come back carrying an earlier object's
                            // settings, so font, text, colour and size are all set again below.
                            var textview = Pools.TextViewPool.Get(Android.App.Application.Context);
                            Typeface font = GetFontFamily(o.fontFamily);
                            textview.SetTypeface(font, TypefaceStyle.Normal);
                            textview.Text = o.text;
                            textview.SetTextColor(o.fill);
                            // The font size is fontSize × 2 in raw pixels and ignores xscale and
                            // yscale: fontSize 24 gives 48 px at any box size.
                            textview.SetTextSize(ComplexUnitType.Px, (float)o.fontSize * 2f);

                            // Text objects get a full 1920x1080 canvas box. This writes into the
                            // passed object itself, so the transform, the layout size and any
                            // later reader of o see these values. At xscale 0.5 the text view is
                            // laid out at 960 px wide.
                            o.width = 1920;
                            o.height = 1080;

                            element = textview;

                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

                if (element != null)
                {
                    InitialTransform initialTransform = CreateInitialTransform(o, xscale, yscale);

                    // The offset restarts at zero for each object, so timing chains only from one
                    // object's entry to its own exit, never across objects.
                    var offset = 0.0;

                    // RelativeLayout places every child at the root's top-left, so the
                    // translations alone set the view's position.
                    element.Rotation = initialTransform.Rotation;
                    element.TranslationX = initialTransform.TranslationX;
                    element.TranslationY = initialTransform.TranslationY;
                    element.Alpha = initialTransform.Alpha;

                    // The entry must be created first. It advances offset by its delay plus
                    // duration, and the exit's start is measured from that point.
                    Animation? entryAnimation = CreateEntryAnimation(o, element, ref offset, xscale, yscale);
                    Animation? exitAnimation = CreateExitAnimation(o, element, ref offset, xscale, yscale);

                    // Passing false lets each animation keep its own interpolator. FillAfter on
                    // the set holds the views in their end state after the animations finish.
                    var animationSet = new AnimationSet(false)
                    {
                        FillEnabled = true,
                        FillAfter = true
                    };

                    if (entryAnimation != null)
                    {
                        animationSet.AddAnimation(entryAnimation);
                    }

                    if (exitAnimation != null)
                    {
                        animationSet.AddAnimation(exitAnimation);
                    }

                    // With a null storyboard the views are laid out but no animations are
                    // recorded. A view already in Items keeps its first set, and this check stops
                    // Dictionary.Add from throwing on the duplicate key.
                    if (sb != null && !sb.Items.ContainsKey(element))
                    {
                        sb.Items.Add(element, animationSet);
                    }

                    // Pixel size is canvas size × object scale × box scale: a 400-unit-wide object
                    // at scaleX 1.5 and xscale 0.5 is 300 px wide.
                    var width = (int)(o.width * o.scaleX * xscale);
                    var height = (int)(o.height * o.scaleY * yscale);

                    root.AddView(element, new RelativeLayout.LayoutParams(width, height));
                }
            }
        }

        /// <summary>
        /// A canvas object rotates by angle degrees about its top-left corner, while Android
        /// rotates a view about its centre. u and v are the offset to the centre (v negated into
        /// y-up), up and vp are that offset rotated, and the translation shifts the view by how far
        /// the centre travels. Example: a 100x50 object at (0,0), scale 1, angle 90 gives u = 50, v
        /// = -25, up = -25 and vp = -50, so TranslationX = -75 and TranslationY = 25.
        /// </summary>
        private static InitialTransform CreateInitialTransform(PresentationObject o, double xscale, double yscale)
        {
            var left = (float)(o.left * xscale);
            var top = (float)(o.top * yscale);
            var u = o.width * o.scaleX * xscale / 2;
            var v = -o.height * o.scaleY * yscale / 2;
            var theta = -o.angle * Math.PI / 180;
            var up = u * Math.Cos(theta) - v * Math.Sin(theta);
            var vp = v * Math.Cos(theta) + u * Math.Sin(theta);
            var rot = (float)o.angle;
            var transx = (float)(left + (up - u));
            var transy = (float)(top - (vp - v));
            var alpha = (float)o.opacity;

            return new InitialTransform() 
            { 
                TranslationX = transx, 
                TranslationY = transy, 
                Rotation = rot, 
                Alpha = alpha 
            };
        }

        /// <summary>
        /// Returns the entry animation or null. offset advances by the effective delay plus
        /// duration for known and unknown names alike. Only an unknown slide direction returns
        /// before offset moves.
        /// </summary>
        private static Animation? CreateEntryAnimation(PresentationObject o, View el, ref double offset, double xscale, double yscale)
        {
            Players.Shared.Api.Animation? animation = o.animations?.entry;

            if (animation == null)
            {
                return null;
            }

            // delay already includes the incoming offset. StartOffset counts from the moment the
            // whole set starts.
            var duration = TimeSpan.FromSeconds(animation.duration);
            var delay = TimeSpan.FromSeconds(offset + animation.delay);

            // Durations under one second are raised to one second, and negative delays become
            // zero. Example: offset 0, delay 0.5 and duration 0.3 become delay 0.5 and duration 1,
            // and offset ends at 1.5.
            if (duration.TotalSeconds < 1)
            {
                duration = TimeSpan.FromSeconds(1);
            }

            if (delay.TotalSeconds < 0)
            {
                delay = TimeSpan.Zero;
            }

            switch (o.animations.entry.name)
            {
                case "appear":
                    {
                        // "appear" switches alpha in 1 ms at its delay, yet offset still grows by
                        // the clamped duration. A following exit therefore starts at least one
                        // second after this one.
                        var anim = new AlphaAnimation(0.0f, 1.0f)
                        {
                            Interpolator = new AccelerateInterpolator(),
                            StartOffset = (long)delay.TotalMilliseconds,
                            Duration = 1
                        };

                        offset += (duration.TotalSeconds + delay.TotalSeconds);

                        return anim;
                    }
                case "slide-in":
                    {
                        // Missing properties default to direction left and 100 canvas units, so a
                        // left slide at xscale 0.5 moves 50 px.
                        var direction = o.animations.entry.properties?.direction ?? AnimationDirection.left;
                        var distance = o.animations.entry.properties?.distance ?? 100;

                        TranslateAnimation? anim = null;
                        float delta;

                        switch (direction)
                        {
                            // Deltas are relative to the view's placed position. left and top move
                            // the view right and down by delta; right and bottom move it left and
                            // up. FillAfter keeps the view at the end point.
                            case AnimationDirection.left:
                                {
                                    delta = (float)(distance * xscale);
                                    anim = new TranslateAnimation(0, delta, 0, 0)
                                    {
                                        StartOffset = (long)delay.TotalMilliseconds,
                                        Duration = (long)duration.TotalMilliseconds,
                                        FillAfter = true,
                                        FillBefore = true,
                                        FillEnabled = true
                                    };
                                    break;
                                }
                            case AnimationDirection.right:
                                {
                                    delta = (float)(distance * xscale);
                                    anim = new TranslateAnimation(0, -delta, 0, 0)
                                    {
                                        StartOffset = (long)delay.TotalMilliseconds,
                                        Duration = (long)duration.TotalMilliseconds,
                                        FillAfter = true,
                                        FillBefore = true,
                                        FillEnabled = true
                                    };
                                    break;
                                }
                            case AnimationDirection.top:
                                {
                                    delta = (float)(distance * yscale);
                                    anim = new TranslateAnimation(0, 0, 0, delta)
                                    {
                                        StartOffset = (long)delay.TotalMilliseconds,
                                        Duration = (long)duration.TotalMilliseconds,
                                        FillAfter = true,
                                        FillBefore = true,
                                        FillEnabled = true
                                    };
                                    break;
                                }
                            case AnimationDirection.bottom:
                                {
                                    delta = (float)(distance * yscale);
                                    anim = new TranslateAnimation(0, 0, 0, -delta)
                                    {
                                        StartOffset = (long)delay.TotalMilliseconds,
                                        Duration = (long)duration.TotalMilliseconds,
                                        FillAfter = true,
                                        FillBefore = true,
                                        FillEnabled = true
                                    };
                                    break;
                                }
                            default:
                                {
                                    return null;
                                }
                        }

                        offset += (duration.TotalSeconds + delay.TotalSeconds);

                        return anim;
                    }
                case "fade-in":
                    {
                        var anim = new AlphaAnimation(0.0f, 1.0f)
                        {
                            Interpolator = new DecelerateInterpolator(),
                            StartOffset = (long)delay.TotalMilliseconds,
                            Duration = (long)duration.TotalMilliseconds
                        };

                        offset += (duration.TotalSeconds + delay.TotalSeconds);
                        return anim;
                    }
                default:
                    {
                        break;
                    }
            }

            // An unknown entry name still pushes the exit back by its delay plus duration.
            offset += (duration.TotalSeconds + delay.TotalSeconds);
            return null;
        }

        /// <summary>
        /// Follows the same clamping as CreateEntryAnimation but leaves offset unchanged, because
        /// nothing is timed after the exit. Unknown names and unknown slide directions give null.
        /// </summary>
        private static Animation? CreateExitAnimation(PresentationObject o, View el, ref double offset, double xscale, double yscale)
        {
            Players.Shared.Api.Animation? animation = o.animations?.exit;

            if (animation == null)
            {
                return null;
            }

            var duration = TimeSpan.FromSeconds(animation.duration);
            // The exit starts after the entry. An entry with delay 0.5 and duration 2 leaves
            // offset at 2.5, so an exit delay of 1 gives StartOffset 3500 ms.
            var delay = TimeSpan.FromSeconds(offset + animation.delay);

            if (duration.TotalSeconds < 1)
            {
                duration = TimeSpan.FromSeconds(1);
            }

            if (delay.TotalSeconds < 0)
            {
                delay = TimeSpan.Zero;
            }

            switch (o.animations.exit.name)
            {
                // "disappear" drops alpha to 0 within 1 ms of its start time.
                case "disappear":
                    {
                        var anim = new AlphaAnimation(1.0f, 0.0f)
                        {
                            Interpolator = new DecelerateInterpolator(),
                            StartOffset = (long)delay.TotalMilliseconds,
                            Duration = 1
                        };

                        return anim;
                    }
                case "slide-out":
                    {
                        var direction = o.animations.exit.properties?.direction ?? AnimationDirection.left;
                        var distance = o.animations.exit.properties?.distance ?? 100;
                        float delta;

                        TranslateAnimation? anim = null;
                        switch (direction)
                        {
                            case AnimationDirection.left:
                                {
                                    delta = (float)(distance * xscale);
                                    // Slide-out signs are the opposite of slide-in: left moves the
                                    // view left by delta, and top moves it up.
                                    anim = new TranslateAnimation(0, -delta, 0, 0)
                                    {
                                        StartOffset = (long)delay.TotalMilliseconds,
                                        Duration = (long)duration.TotalMilliseconds,
                                        FillAfter = true,
                                        FillBefore = true,
                                        FillEnabled = true
                                    };
                                    break;
                                }
                            case AnimationDirection.right:
                                {
                                    delta = (float)(distance * xscale);
                                    anim = new TranslateAnimation(0, delta, 0, 0)
                                    {
                                        StartOffset = (long)delay.TotalMilliseconds,
                                        Duration = (long)duration.TotalMilliseconds,
                                        FillAfter = true,
                                        FillBefore = true,
                                        FillEnabled = true
                                    };
                                    break;
                                }
                            case AnimationDirection.top:
                                {
                                    delta = (float)(distance * yscale);
                                    anim = new TranslateAnimation(0, 0, 0, -delta)
                                    {
                                        StartOffset = (long)delay.TotalMilliseconds,
                                        Duration = (long)duration.TotalMilliseconds,
                                        FillAfter = true,
                                        FillBefore = true,
                                        FillEnabled = true
                                    };
                                    break;
                                }
                            case AnimationDirection.bottom:
                                {
                                    delta = (float)(distance * yscale);
                                    anim = new TranslateAnimation(0, 0, 0, delta)
                                    {
                                        StartOffset = (long)delay.TotalMilliseconds,
                                        Duration = (long)duration.TotalMilliseconds,
                                        FillAfter = true,
                                        FillBefore = true,
                                        FillEnabled = true
                                    };
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                        return anim;
                    }
                case "fade-out":
                    {
                        var anim = new AlphaAnimation(1.0f, 0.0f)
                        {
                            Interpolator = new AccelerateInterpolator(),
                            StartOffset = (long)delay.TotalMilliseconds,
                            Duration = (long)duration.TotalMilliseconds,
                            FillEnabled = true,
                            FillAfter = true
                        };

                        return anim;
                    }
                default:
                    {
                        break;
                    }
            }

            return null;
        }

        /// <summary>
        /// Maps a font key to an asset path loaded through TypefacePool, so each file is read only
        /// once. Several keys share one file. Unknown or null keys fall back to the same file as
        /// the final branch.
        /// </summary>
        public static Typeface GetFontFamily(string fontFamily)
        {
            Typeface font = fontFamily switch
            {
                "bellevue-stencil" => TypefacePool.Get("fonts/Bellevue-Stencil.otf"),
                "times-new-roman" => TypefacePool.Get("fonts/ufonts.com_time-roman.ttf"),
                "arial" => TypefacePool.Get("fonts/ufonts.com_time-roman.ttf"),
                "trebuchet" => TypefacePool.Get("fonts/ufonts.com_time-roman.ttf"),
                "gothamrnd-book" => TypefacePool.Get("fonts/GothamRnd-Book.otf"),
                "gothamrnd-medium" => TypefacePool.Get("fonts/GothamRnd-Medium.otf"),
                "blair-itc-light" => TypefacePool.Get("fonts/blair_itc_light1.ttf"),
                _ => TypefacePool.Get("fonts/ufonts.com_time-roman.ttf"),
            };
            return font;
        }
    }

    /// <summary>
    /// Holds one animation set per laid-out view until RunAnimation starts them.
    /// </summary>
    public class StoryBoard
    {
        public Dictionary<View, AnimationSet> Items { get; set; } = new Dictionary<View, AnimationSet>();

        /// <summary>
        /// All sets start together, and each child animation's StartOffset spaces the entry and
        /// exit in time.
        /// </summary>
        public void RunAnimation()
        {
            foreach (KeyValuePair<View, AnimationSet> o in Items)
            {
                var view = o.Key;
                var animationSet = o.Value;

                view.StartAnimation(animationSet);
            }
        }

        /// <summary>
        /// Clear only forgets the pairs. It does not cancel animations already started on the
        /// views.
        /// </summary>
        public void Clear()
        {
            Items.Clear();
        }
    }
}
