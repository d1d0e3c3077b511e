/*
 * Caches typefaces by asset path. The first request loads the file from the application's assets,
 * and later requests for the same path return that same object. Entries are never removed.
 */
using Android.Graphics;
using System.Collections.Generic;
using Application = Android.App.Application;

namespace AndroidPlayer.Pool;

public class TypefacePool
{
    private static readonly Dictionary<string, Typeface> _typefaces = new Dictionary<string, Typeface>();

    public static Typeface Get(string path)
    {
        if (_typefaces.TryGetValue(path, out Typeface typeface))
        {
            return typeface;
        }

        typeface = Typeface.CreateFromAsset(Application.Context.Assets, path);
        _typefaces.Add(path, typeface);

        return typeface;
    }
}
