/*
 * Hands out pooled GradientDrawables restyled from a type and a colour array: "rect" gives a
 * square-cornered rectangle and "circle" gives an oval. The Context only reaches the factory when
 * no free drawable exists. If the pool yields null, Get throws instead of styling it.
 */
using Android.Content;
using Android.Graphics.Drawables;
using System;

namespace AndroidPlayer.Pool;

public class GradientDrawablePool : Pool<Context, GradientDrawable>
{
    public GradientDrawablePool(Func<Context, GradientDrawable> factory) : base(factory)
    {
    }

    public GradientDrawable Get(Context context, string type, int[] colors)
    {
        var drawable = base.Get(context);
        if (drawable == null)
        {
            throw new ArgumentNullException("gradientDrawable");
        }

        if (type == "rect")
        {
            drawable.SetColors(colors);
            drawable.SetShape(ShapeType.Rectangle);
            // The eight zeros are an x and a y radius for each of the four corners, which clears
            // any rounding left over from earlier use.
            drawable.SetCornerRadii(new float[] { 0, 0, 0, 0, 0, 0, 0, 0 });
        }
        else if (type == "circle")
        {
            drawable.SetColors(colors);
            drawable.SetShape(ShapeType.Oval);
        }

        // For any other type, the drawable comes back with whatever colours and shape it last had.
        return drawable;
    }
}
