/*
 * Pools TextViews built by the factory. Released views keep their old text, font and colour until
 * a caller sets them again.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;

namespace AndroidPlayer.Pool;

public class TextViewPool : Pool<Context, TextView>
{
    public TextViewPool(Func<Context, TextView> factory) : base(factory)
    {
    }

    protected static Dictionary<TextView, Typeface> Dictionary = new Dictionary<TextView, Typeface>();
}
