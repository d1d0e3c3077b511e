/*
 * Unit tests of player helpers that need no screen or server: the colour converter for
 * presentation JSON, saving settings, the remaining-time text, and view model change events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Android.Graphics;
using AndroidPlayer.Helper;
using Newtonsoft.Json;
using Players.Shared;
using Players.Shared.Api;
using Players.Shared.ViewModels;
using Xunit;

namespace Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Wraps a single colour so that Read can parse a bare JSON value as the Color property
        /// with ColorJsonConverter.
        /// </summary>
        class Holder
        {
            public Color Color { get; set; }
        }

        static Color Read(string json) => JsonConvert.DeserializeObject<Holder>("{\"Color\":" + json + "}", new ColorJsonConverter()).Color;

        [Fact]
        public void ColourStringsOfPresentationsAreRead()
        {
            // Six hex digits get full alpha, 0xFF. Eight digits carry alpha first, so "#40102030"
            // keeps 0x40. ToArgb returns an int, hence the unchecked casts for values with the top
            // bit set.
            Assert.Equal(unchecked((int)0xFF102030), Read("\"#102030\"").ToArgb());
            Assert.Equal(0x40102030, Read("\"#40102030\"").ToArgb());
            Assert.Equal(unchecked((int)0xFFFF0000), Read("\"red\"").ToArgb());
            Assert.Equal(unchecked((int)0xFF0A141E), Read("\"rgb(10, 20, 30)\"").ToArgb());
            // Alpha 0.5 comes out as 0x80, which is 128, and 10, 20, 30 become 0A, 14, 1E.
            Assert.Equal(0x800A141E, unchecked((uint)Read("\"rgba(10,20,30,0.5)\"").ToArgb()));
            // Empty text and null both read as 0, which is transparent black.
            Assert.Equal(0, Read("\"\"").ToArgb());
            Assert.Equal(0, Read("null").ToArgb());
            // Writing gives #AARRGGBB, so alpha 128 appears as 80 in front.
            Assert.Equal("{\"Color\":\"#800A141E\"}", JsonConvert.SerializeObject(new Holder { Color = Color.Argb(128, 10, 20, 30) }, Formatting.None, new ColorJsonConverter()));
        }

        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            // These writes go to the Settings.Default shared by the whole process, which
            // CommandTests also uses.
            Settings.Default.Username = "someone";
            Settings.Default.ChannelId = 7;
            Settings.Default.Save();

            var read = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(Settings.FilePath));
            Assert.Equal("someone", read.Username);
            Assert.Equal(7, read.ChannelId);
            Assert.Equal(Settings.Default.EventLoopFrequency, read.EventLoopFrequency);
        }

        [Fact]
        public void RemainingTimeIsMinutesAndSecondsOrADash()
        {
            // 75 seconds give one minute and 15 seconds. Infinity and NaN have no time to show, so
            // they give a dash.
            Assert.Equal("1:15", FormattingHelpers.FormatRemaining(75));
            Assert.Equal("-", FormattingHelpers.FormatRemaining(double.PositiveInfinity));
            Assert.Equal("-", FormattingHelpers.FormatRemaining(double.NaN));
        }

        class Model : ViewModelBase
        {
            public string Name
            {
                // Answers "none" until a value has been set.
                get => Get("none");
                set => Set(value);
            }
        }

        [Fact]
        public void ViewModelPropertiesRaiseChangesOnlyWhenTheyChange()
        {
            var model = new Model();
            var changed = new List<string>();
            model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.Equal("none", model.Name);
            model.Name = "a";
            model.Name = "a";
            model.Name = "b";

            Assert.Equal("b", model.Name);
            // Setting "a" twice raises only one event, because the second set changes nothing; "b"
            // raises the second event.
            Assert.Equal(new[] { "Name", "Name" }, changed);
        }
    }
}
