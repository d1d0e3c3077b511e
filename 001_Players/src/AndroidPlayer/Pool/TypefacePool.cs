using Android.Graphics;
using System.Collections.Generic;
using Application = Android.App.Application;

namespace AndroidPlayer.Pool;

/// <summary>
/// Caches typefaces by asset path, so each font file is loaded once per process.
/// </summary>
public class TypefacePool
{
    private static readonly Dictionary<string, Typeface> _typefaces = new Dictionary<string, Typeface>();

    /// <summary>
    /// Not synchronised, so it should be called from one thread only.
    /// </summary>
    public static Typeface Get(string arg)
    {
        if (_typefaces.TryGetValue(arg, out Typeface callback))
        {
            return callback;
        }

        callback = Typeface.CreateFromAsset(Application.Context.Assets, arg);
        _typefaces.Add(arg, callback);

        return callback;
    }
}
