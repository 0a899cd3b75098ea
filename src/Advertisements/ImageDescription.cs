/*
 * Position, scale and source URL of one creative image, read from JSON that needs an offset object
 * with integer x and y, a float scale and a string url; any missing field throws
 * ArgumentException.
 */
using UnityEngine.Cloud;

namespace UnityEngine.Advertisements
{
    internal class ImageDescription
    {
        public ImageDescription(JSON json)
        {
            json.CheckExists("offset");
            JSON offset = json.ToJSON("offset");

            offsetX = offset.GetInt("x");
            offsetY = offset.GetInt("y");
            scale = json.GetFloat("scale");
            url = json.GetString("url");
        }

        /// <summary>
        /// Leaves the offsets at zero and url null.
        /// </summary>
        public ImageDescription()
        {
        }

        public int offsetX { get; set; }

        public int offsetY { get; set; }

        public float scale { get; set; }

        public string url { get; set; }
    }
}
