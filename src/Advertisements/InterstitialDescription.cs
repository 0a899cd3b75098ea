/*
 * One interstitial as the server returns it: its id, click-through URL and list of creatives. It
 * can be built from JSON or written back to JSON. It also answers which creatives and image URLs
 * apply to a given form factor, which InterstitialDownloader uses to decide what to fetch.
 */
using System.Collections.Generic;
using UnityEngine.Cloud;

namespace UnityEngine.Advertisements
{
    internal class InterstitialDescription
    {
        private readonly JSON m_OriginalJson;

        public InterstitialDescription()
        {
            creatives = new List<CreativeDescription>();
        }

        public InterstitialDescription(JSON json) : this()
        {
            // Kept so ToJSON returns exactly the text that was parsed.
            m_OriginalJson = json;
            id = json.GetString("interstitial_id");

            targetUrl = json.GetString("target_url");

            // A creative missing a required field makes the whole description throw, and ApiClient
            // then reports a result with no description.
            foreach (JSON v in json.ToArray<JSON>("creatives"))
            {
                creatives.Add(new CreativeDescription(v));
            }
        }

        public string id { get; set; }

        public string targetUrl { get; set; }

        public List<CreativeDescription> creatives { get; set; }

        public string ToJSON()
        {
            if (m_OriginalJson != null)
            {
                return m_OriginalJson.ToString();
            }
            else
            {
                // Without source JSON, creatives are written as an empty array even when the list
                // has entries.
                JSON json = new JSON();
                json.fields.Add("interstitial_id", id);
                json.fields.Add("target_url", targetUrl);
                json.fields.Add("creatives", new JSON[0]);
                return json.serialized;
            }
        }

        /// <summary>
        /// Filters by form factor only, since CouldEverBecomeCompatibleWith ignores orientation.
        /// </summary>
        public List<CreativeDescription> CreativesCompatibleWith(PlaybackEnvironment playbackEnvironment)
        {
            var results = new List<CreativeDescription>();
            foreach (CreativeDescription c in creatives)
            {
                if (c.CouldEverBecomeCompatibleWith(playbackEnvironment))
                {
                    results.Add(c);
                }
            }
            return results;
        }

        /// <summary>
        /// Collects the base, frame and close URLs of every creative with this form factor, keeping
        /// duplicates; an empty list means nothing can be shown on this device.
        /// </summary>
        public List<string> AllRequiredUrlsForFormFactor(FormFactor formFactor)
        {
            var results = new List<string>();
            foreach (CreativeDescription c in creatives)
            {
                if (c.formFactor != formFactor)
                {
                    continue;
                }
                results.AddRange(c.requiredUrls);
            }
            return results;
        }
    }
}
