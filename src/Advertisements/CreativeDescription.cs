/*
 * Describes one creative of an interstitial: its form factor, its orientation and the three images
 * (base, frame, close) it is drawn from. It is built from a creative JSON object and throws
 * ArgumentException when a required field is missing. It also decides whether it can be shown in a
 * given playback environment.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Cloud;

namespace UnityEngine.Advertisements
{
    internal class CreativeDescription
    {
        /// <summary>
        /// Default creative with empty images, whose urls are null and offsets zero.
        /// </summary>
        public CreativeDescription()
        {
            baseImage = new ImageDescription();
            closeImage = new ImageDescription();
            frameImage = new ImageDescription();
        }

        public CreativeDescription(JSON json)
        {
            // GetEnum matches enum names without regard to case; the form factor comes from the
            // display_class field.
            orientation = json.GetEnum<ScreenOrientation>("orientation");
            formFactor = json.GetEnum<FormFactor>("display_class");
            baseImage = new ImageDescription(json.GetJSON("base"));
            closeImage = new ImageDescription(json.GetJSON("close"));
            frameImage = new ImageDescription(json.GetJSON("frame"));
        }

        public ScreenOrientation orientation { get; set; }

        public FormFactor formFactor { get; set; }

        public ImageDescription baseImage { get; set; }

        public ImageDescription frameImage { get; set; }

        public ImageDescription closeImage { get; set; }

        /// <summary>
        /// Always yields three URLs in base, frame, close order; equal URLs are yielded again, not
        /// merged.
        /// </summary>
        public IEnumerable<String> requiredUrls
        {
            get
            {
                yield return baseImage.url;
                yield return frameImage.url;
                yield return closeImage.url;
            }
        }

        /// <summary>
        /// Ignores orientation, unlike IsCurrentlyCompatibleWith, which Show uses to pick what to
        /// draw right now.
        /// </summary>
        public bool CouldEverBecomeCompatibleWith(PlaybackEnvironment playbackEnvironment)
        {
            return playbackEnvironment.formFactor == formFactor;
        }

        public bool IsCurrentlyCompatibleWith(PlaybackEnvironment playbackEnvironment)
        {
            if (playbackEnvironment.formFactor != formFactor)
            {
                return false;
            }
            if (playbackEnvironment.orientation != orientation)
            {
                return false;
            }
            return true;
        }
    }
}
