/*
 * Pools plain Views built by the factory. PresentationBuilder uses them to display shape
 * drawables.
 */
using Android.Content;
using Android.Media;
using Android.Views;
using Android.Widget;
using System;
using Application = Android.App.Application;

namespace AndroidPlayer.Pool;

public class ViewPool : Pool<Context, View>
{
    public ViewPool(Func<Context, View> factory) : base(factory)
    {
    }
}
