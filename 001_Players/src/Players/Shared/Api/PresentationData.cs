/*
 * Models a presentation read from JSON. A versioned wrapper holds the data string, and the decoded
 * scene holds a background, dimensions, a background image and drawable objects with their entry
 * and exit animations. GetPresentationDuration derives a running time from those animation
 * timings.
 */
using System;
using Android.Graphics;
using Newtonsoft.Json;

namespace Players.Shared.Api
{
    public class DevPlayerData
    {
        // ReSharper disable once InconsistentNaming
        public string data { get; set; }
        public int version { get; set; }
        
        /// <summary>
        /// Excluded from JSON in both directions, so it stays null after deserializing until code
        /// assigns it.
        /// </summary>
        [JsonIgnore]
        public PresentationData PresentationData { get; set; }
    }

    public class PresentationData
    {
        public PresentationObject[] objects { get; set; }
        public Color background { get; set; }
        public Dimensions dimensions { get; set; }
        public BackgroundImage backgroundImage { get; set; }
        
        /// <summary>
        /// Excluded from JSON, and GetPresentationDuration neither reads nor sets it; it computes
        /// its result again on each call.
        /// </summary>
        [JsonIgnore]
        public TimeSpan duration { get; set; }

        /// <summary>
        /// Returns the longest timeline of any single object. A null objects array gives
        /// TimeSpan.Zero, and an object with no animations counts as zero.
        /// </summary>
        public TimeSpan GetPresentationDuration()
        {
            var maxDuration = 0d;
                                
            if (objects is null)
            {
                return TimeSpan.FromSeconds(maxDuration);
            }
            
            foreach (var obj in objects)
            {
                // The span of each object is entry delay + entry duration + exit delay + exit
                // duration, with any missing part taken as 0. For example, entry 0.5 + 1 and exit
                // 2 + 1 gives 4.5 seconds. The maximum across objects is kept, not the sum.
                maxDuration =Math.Max(maxDuration, (obj?.animations?.entry?.delay ?? 0)+(obj?.animations?.entry?.duration??0)+(obj?.animations?.exit?.delay??0)+(obj?.animations?.exit?.duration??0));
            }
            
            return TimeSpan.FromSeconds(maxDuration);
        }
    }

    public class BackgroundImage
    {
        public string type { get; set; }
        public string src { get; set; }
        public string originX { get; set; }
        public string originY { get; set; }
        public double left { get; set; }
        public double top { get; set; }
        public double width { get; set; }
        public double height { get; set; }
    }

    public class Dimensions
    {
        public float width { get; set; }
        public float height { get; set; }
    }

    public class Animation
    {
        public string name { get; set; }
        /// <summary>
        /// Delay and duration are read as seconds by GetPresentationDuration.
        /// </summary>
        public float delay { get; set; }
        public float duration { get; set; }
        public AnimationProperties properties { get; set; }
    }

    public class AnimationProperties
    {
        public AnimationDirection direction { get; set; }
        public float distance { get; set; }
        public string easing { get; set; }
        public bool reverse { get; set; }
        public float repeat { get; set; }
    }

    public class Animations
    {
        public Animation entry { get; set; }
        public Animation exit { get; set; }
    }

    public class PresentationObject
    {
        public string type { get; set; }
        public string originX { get; set; }
        public string originY { get; set; }
        public double left { get; set; }
        public double top { get; set; }
        public double width { get; set; }
        public double height { get; set; }
        public Color fill { get; set; }
        public Color stroke { get; set; }
        public double strokeWidth { get; set; }
        public double scaleX { get; set; }
        public double scaleY { get; set; }
        public double angle { get; set; }
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public double opacity { get; set; }
        public Object shadow { get; set; }
        public double radius { get; set; }
        public string src { get; set; }
        public string text { get; set; }
        public double fontSize { get; set; }
        public string fontWeight { get; set; }
        public string fontFamily { get; set; }
        public string fontStyle { get; set; }
        public double lineHeight { get; set; }
        public string textDecoration { get; set; }
        public string textAlign { get; set; }
        public Color textBackgroundColor { get; set; }
        public double charSpacing { get; set; }
        public double x1 { get; set; }
        public double y1 { get; set; }
        public double x2 { get; set; }
        public double y2 { get; set; }
        public Animations animations { get; set; }
        
    }
}
