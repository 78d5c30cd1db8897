using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InstantCore
{
    /// <summary>
    /// Represents a slideshow in the instant system, including a series of {InstantSlide} instances representing the
    /// slides themselves, and a list of audio tracks.
    /// </summary>
    public class InstantSlideshow
    {
        /// <summary>
        /// Represents the individual slides making up the slideshow.
        /// </summary>
        public List<InstantSlide> Slides { get; set; } = new List<InstantSlide>();

        /// <summary>
        /// A Boolean indicating whether there are any spots in the slideshow that require text to be placed
        /// in them.
        /// </summary>
        [JsonIgnore]
        public bool HasText
        {
            get
            {
                return checkForSlidesWithSpot();
            }
        }

        /// <summary>
        /// The total duration of the slideshow.
        /// </summary>
        [JsonIgnore]
        public int Duration
        {
            get
            {
                // Sums each slide's Delay, so two slides with delays 3 and 5 give 8; an empty
                // slide list gives 0, and the sum can overflow int for very large delays.
                return Slides.Sum(prop => prop.Delay);
            }
        }

        /// <summary>
        /// Represents the audio tracks within the slideshow.
        /// </summary>
        public List<InstantMedia> AudioTracks { get; set; } = new List<InstantMedia>();

        /// <summary>
        /// Class constructor
        /// </summary>
        public InstantSlideshow()
        {
            
        }

        /// <summary>
        /// Initialises the InstantSlideshow instance with a preset series of slides and tracks,
        /// useful for deserialisation.
        /// </summary>
        /// <param name="slides">The series of slides.</param>
        /// <param name="audioTracks">The series of audio tracks.</param>
        public InstantSlideshow(List<InstantSlide> slides, List<InstantMedia> audioTracks)
        {
            // The given lists are stored as passed, so a null argument leaves the property null
            // and later reads of Duration or HasText will throw.
            Slides = slides;
            AudioTracks = audioTracks;
        }

        private bool checkForSlidesWithSpot()
        {
            foreach (InstantSlide slide in Slides)
            {
                // A slide counts as having text as soon as its Spot is non-null; the loop stops at
                // the first such slide.
                if (slide.Spot != null)
                    return true;
            }

            // Also reached when Slides is empty, so an empty slideshow reports no text.
            return false;
        }

        /// <summary>
        /// Gets the javascript commands for managing this slideshow in the preview user agent.
        /// </summary>
        /// <returns>The Javascript commands as a string.</returns>
        public string GetSlidesJavascript()
        {
            // Concatenates each slide's ToString output with no separator, in slide order; an
            // empty slide list yields an empty string.
            return string.Join("", Slides.Select(o => o.ToString()));
        }
    }
}
