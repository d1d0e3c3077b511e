/*
 * Pools ImageViews and records which Bitmap each handed-out view shows. Release can then clear the
 * view, free that bitmap and drop the record.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;

namespace AndroidPlayer.Pool;

public class ImageViewPool : Pool<Context, ImageView>
{
    public ImageViewPool(Func<Context, ImageView> factory) : base(factory)
    {
    }

    protected static Dictionary<ImageView, Bitmap> Dictionary = new Dictionary<ImageView, Bitmap>();

    public ImageView Get(Context context, Bitmap bitmap)
    {
        var img = base.Get(context);

        if (bitmap == null)
        {
            throw new ArgumentNullException(nameof(bitmap));
        }

        // Add throws if the view is already recorded, so each view must be released before the
        // pool can hand it out again.
        Dictionary.Add(img, bitmap);

        img.SetImageBitmap(bitmap);

        return img;
    }

    public override void Release(ImageView view)
    {
        base.Release(view);

        view.SetImageBitmap(null);

        if (Dictionary.TryGetValue(view, out Bitmap bm))
        {
            // The bitmap is recycled only after the view no longer displays it.
            bm.Recycle();
            bm.Dispose();
            Dictionary.Remove(view);
        }
    }
}
