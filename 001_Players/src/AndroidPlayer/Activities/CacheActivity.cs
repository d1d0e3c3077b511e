/*
 * Lists the cached image and video file names and lets the user empty the cache. OnCreate
 * registers the activity with Alert, inflates the layout, fills the list and wires the button. A
 * click awaits CacheService.ClearCache and then rebuilds the list from fresh cache info.
 */
using System;
using System.Linq;
using System.Security;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using Players.Shared;
using Players.Shared.Api;

namespace AndroidPlayer.Activities
{
    [Android.App.Activity(Label = "CacheActivity", Theme = "@style/MyTheme")]
    public class CacheActivity : Android.App.Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Alert.CurrentActivity = this;

            SetContentView(Resource.Layout.Cache);

            ShowFiles();

            Button clearCacheBtn = FindViewById<Button>(Resource.Id.ClearCache);
            clearCacheBtn.Click += ClearCacheBtn_Click;
        }

        private void ShowFiles()
        {
            var info = CacheService.GetCacheInfo();
            
            // Union merges both lists and drops duplicate names, so a name found in both appears
            // only once.
            string[] files = info .Images.Union(info.Videos).ToArray();

            // A new adapter is built on each call, so refreshing after a clear replaces the whole
            // list.
            var adapter = new ArrayAdapter<string>(this, Resource.Layout.listitem, files);

            ListView listView = FindViewById<ListView>(Resource.Id.FileList);

            listView.Adapter = adapter;
        }

        private async void ClearCacheBtn_Click(object sender, EventArgs e)
        {
            Serilog.Log.Information("Clearing cache");
            await CacheService.ClearCache();
            
            ShowFiles();
        }
    }
}
