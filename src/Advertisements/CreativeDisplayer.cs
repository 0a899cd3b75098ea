/*
 * Draws a downloaded creative as a full-screen overlay and reports how the player dismissed it.
 * TextureCreator decodes stored image bytes into textures. CreativeDisplayer loads the base, frame
 * and close images from the store in its constructor and fails at once if any is missing or
 * unreadable. Start sizes the frame to the screen, gives the other two images the same scale, and
 * runs a coroutine that fades a black backdrop and the images in and routes a click on the base or
 * close image to Finish. After Finish the coroutine fades out, destroys the textures and stops.
 */
namespace UnityEngine.Advertisements
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine.Cloud;

    /// <summary>
    /// Pairs a texture with a flag that is true only when decoding produced a usable image; width
    /// and height read the texture directly, so they need a non-null texture.
    /// </summary>
    internal class TextureWrapper
    {
        public bool valid { get; set; }

        public Texture2D texture { get; set; }

        public int width
        {
            get
            {
                return texture.width;
            }
        }

        public int height
        {
            get
            {
                return texture.height;
            }
        }
    }

    internal class TextureCreator : ITextureCreator
    {
        private ILog m_Log;

        public TextureCreator(ILog log)
        {
            m_Log = log;
        }

        /// <summary>
        /// Always returns a wrapper; on any failure it has valid false and no texture instead of
        /// throwing.
        /// </summary>
        public TextureWrapper Create(byte[] bytes)
        {
            var wrapper = new TextureWrapper();
            try
            {
                // The 1x1 size is only a starting point; LoadImage resizes the texture to the
                // decoded image.
                Texture2D tmpTexture2D = new Texture2D(1, 1);
                if (tmpTexture2D.LoadImage(bytes))
                {
                    // Images of 8 pixels or fewer in either dimension are rejected: 8x100 fails,
                    // 9x9 passes.
                    if (tmpTexture2D.width > 8 && tmpTexture2D.height > 8)
                    {
                        m_Log.LogDebug(String.Format("Created texture with height {0} and width {1}", tmpTexture2D.height, tmpTexture2D.width));
                        wrapper.texture = tmpTexture2D;
                        wrapper.valid = true;
                    }
                    else
                    {
                        m_Log.LogError("Failed to create texture from bytes");
                    }
                }
            }
            catch (Exception)
            {
                // just swallow it
            }
            return wrapper;
        }
    }

    internal class CreativeDisplayer
    {
        private readonly CreativeDescription m_Creative;
        private readonly Action<ShowResult> m_ResultCallback;
        /// <summary>
        /// Set by a constructor failure or by Finish; it makes Start do nothing and turns the draw
        /// loop's fade into a fade-out.
        /// </summary>
        private bool m_Finished;
        /// <summary>
        /// Real time at which the current fade began.
        /// </summary>
        private float m_StartTime;
        /// <summary>
        /// Keyed by base, frame and close; the draw loop destroys all of them when the fade-out
        /// ends.
        /// </summary>
        private readonly Dictionary<string, TextureWrapper> m_Textures = new Dictionary<string, TextureWrapper>();
        private readonly List<Widget> m_Widgets = new List<Widget>();

        public CreativeDisplayer(CreativeDescription creative, IFileStore fileStore, ITextureCreator textureCreator, Action<ShowResult> resultCallback)
        {
            try
            {
                // A URL missing from the store raises KeyNotFoundException, as MemoryStore.GetItem
                // does, which ends construction with Failed.
                m_Textures.Add("base", textureCreator.Create(fileStore.GetItem(creative.baseImage.url)));
                m_Textures.Add("frame", textureCreator.Create(fileStore.GetItem(creative.frameImage.url)));
                m_Textures.Add("close", textureCreator.Create(fileStore.GetItem(creative.closeImage.url)));
            }
            catch (KeyNotFoundException)
            {
                m_Finished = true;
                resultCallback(ShowResult.Failed);
                return;
            }
            // All three textures must have decoded; one bad image fails the whole creative.
            foreach (TextureWrapper wrapper in m_Textures.Values)
            {
                if (!wrapper.valid)
                {
                    m_Finished = true;
                    resultCallback(ShowResult.Failed);
                    return;
                }
            }
            // Assigned only on success, so a failed displayer has no creative or callback and
            // relies on m_Finished to make Start a no-op.
            m_Creative = creative;
            m_ResultCallback = resultCallback;
        }

        // For automated testing. When set, next OnGUI will create an phantom click with recorded position
        private static Vector2 s_FakeInputEventForTestingPurposes = new Vector2(0f,0f);

        public void Start()
        {
            if (m_Finished)
            {
                return;
            }

            // The frame is sized first; its scale starts at 1 and doubles while the doubled image
            // still fits within the screen margins.
            var frameImageWidget = new Widget(m_Creative.frameImage, m_Textures["frame"], 1, null);
            frameImageWidget.DoubleSizeUntilBigEnough();
            var scale = frameImageWidget.scale;

            m_Widgets.Add(frameImageWidget);
            // Base and close share the frame's scale so their offsets line up. The base reports
            // Clicked and the close image Closed; the frame has no callback, so clicks on it fall
            // through and are ignored.
            m_Widgets.Add(new Widget(m_Creative.baseImage, m_Textures["base"], scale, () => Finish(ShowResult.Clicked)));
            m_Widgets.Add(new Widget(m_Creative.closeImage, m_Textures["close"], scale, () => Finish(ShowResult.Closed)));

            // Real time is used so the fade keeps going while Show has set the time scale to 0.
            m_StartTime = Time.realtimeSinceStartup;
            CoroutineManager.StartCoroutine(DrawLoop());
        }

        /// <summary>
        /// Marking finished stops further clicks from being handled, and resetting the start time
        /// makes the fade-out begin from full opacity.
        /// </summary>
        private void Finish(ShowResult showResult)
        {
            m_Finished = true;
            m_StartTime = Time.realtimeSinceStartup;
            m_ResultCallback(showResult);
        }

        private IEnumerator DrawLoop()
        {
            // A 1x1 black texture stretched over the whole screen as a backdrop, with its alpha
            // driven by progress.
            Texture2D blacktexture = new Texture2D(1, 1);
            blacktexture.SetPixel(0, 0, new Color(0, 0, 0, 1.0f));
            var wait = new WaitForEndOfFrame();
            while (true)
            {
                yield return null;
                // Progress rises three units per second and is clamped at 1, so a fade takes about
                // a third of a second. For example, 0.1 s after start it is 0.3, giving a backdrop
                // alpha of 0.15 and an image alpha of 0.3.
                float progress = (Time.realtimeSinceStartup - m_StartTime) * 3;
                if (progress > 1.0f)
                {
                    progress = 1.0f;
                }

                if (m_Finished)
                {
                    // While finishing, the value is inverted: 0.1 s after Finish it is 0.7, so the
                    // overlay fades out over the same third of a second.
                    progress = (1.0f - progress);
                    // Once the fade-out ends, the coroutine releases its textures and stops drawing.
                    if (Math.Abs(progress) < 0.001f)
                    {
                        UnityEngine.Object.Destroy(blacktexture);
                        foreach (TextureWrapper wrapper in m_Textures.Values)
                        {
                            UnityEngine.Object.Destroy(wrapper.texture);
                        }
                        yield break;
                    }
                }

                Vector2 clickPos = new Vector2();

                // Clicks are ignored during the fade-out, so the result is reported only once.
                if (!m_Finished && GetClickEvent(ref clickPos))
                {
                    // A reversed copy is tested so the widget drawn last, the close image, gets
                    // the click first; the first widget that handles it ends the search.
                    var newWidgets = new List<Widget>(m_Widgets);
                    newWidgets.Reverse();
                    foreach (var widget in newWidgets)
                    {
                        if (widget.HandleClick(clickPos))
                        {
                            break;
                        }
                    }
                }

                // Drawing waits for the end of the frame, so the overlay is painted over what the
                // frame has already rendered.
                yield return wait;
                
                GL.PushMatrix();
                // Switches to a pixel-space projection so the rects below are in screen pixels;
                // the matching PopMatrix restores the previous matrices.
                GL.LoadPixelMatrix();
                Color backgroundTintColor = new Color(0, 0, 0, progress * 0.5f);
                Graphics.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), blacktexture, new Rect(0, 0, 1, 1), 0, 0, 0, 0, backgroundTintColor);
                // Drawn in list order (frame, base, close), so the close image ends up on top.
                foreach (var widget in m_Widgets)
                {
                    widget.Draw(progress);
                }

                // restore old value
                GL.PopMatrix();
            }
        }

        /// Read input from various sources. Currently:
        ///   - LMB
        ///   - A mouse event synthesised for test automation
        private bool GetClickEvent(ref Vector2 clickPos)
        {
            // Real mouse event?
            if (Input.GetMouseButtonDown(0))
            {
                // Only a left-button press during this frame counts; holding the button does not
                // repeat the click.
                clickPos = Input.mousePosition;
                return true;
            }

            // Synthesised input event for test automation
            if (s_FakeInputEventForTestingPurposes.x > 0f)
            {
                // A synthesized click is used once and then cleared; an x of 0 or less means none
                // is pending.
                clickPos = s_FakeInputEventForTestingPurposes;
                s_FakeInputEventForTestingPurposes = new Vector2(0.0f, 0.0f);
                return true;
            }

            return false;
        }

        /// <summary>
        /// One image placed relative to the screen centre at an integer scale, with an optional
        /// click action.
        /// </summary>
        internal class Widget
        {
            private readonly Action m_ClickCallback;
            private readonly ImageDescription m_ImageDescription;
            private readonly TextureWrapper m_Texture;
            private Rect m_Rect;

            public Widget(ImageDescription imageDescription, TextureWrapper texture, int scale, Action clickCallback)
            {
                m_ImageDescription = imageDescription;
                m_ClickCallback = clickCallback;
                m_Texture = texture;
                this.scale = scale;
                m_Rect = CalculateRect();
            }

            public int scale { get; private set; }

            /// <summary>
            /// Centres the scaled texture on the screen and shifts it by the scaled offsets. On an
            /// 800x600 screen, a 100x50 texture at scale 1 with zero offsets gives a corner of
            /// (350, 325) and a rect at x 350, y 275, 100 by 50, which is centred. A positive
            /// offsetY raises y by offsetY times scale.
            /// </summary>
            private Rect CalculateRect()
            {
                Vector2 center = new Vector2(Screen.width / 2.0f, Screen.height / 2.0f);
                var width = m_Texture.width * scale;
                var height = m_Texture.height * scale;
                Vector2 offsetVector = new Vector2(m_ImageDescription.offsetX, -m_ImageDescription.offsetY) * scale;
                Vector2 topLeftCorner = center - new Vector2(width / 2.0f, -height / 2.0f) + offsetVector;
                return new Rect(topLeftCorner.x, Screen.height - topLeftCorner.y, width, height);
            }

            /// <summary>
            /// True when a rect twice as large about the same centre would still leave at least 10%
            /// of the screen free on every side. On a 1000x1000 screen with a centred 100x100
            /// frame, scales 2, 4 and 8 are reached because each next size still fits; at scale 4
            /// the doubled rect spans exactly 100 to 900, the margins. At scale 8 the doubled rect
            /// would be 1600 wide, so the frame ends up 800 pixels wide.
            /// </summary>
            private bool IsRectTooSmallForScreen(Rect rect)
            {
                var sizeWithMargins = DoubleSize(rect);
                float marginX = 0.1f * Screen.width;
                float marginY = 0.1f * Screen.height;
                if ((sizeWithMargins.x + sizeWithMargins.width) > (Screen.width - marginX))
                {
                    return false;
                }
                if (sizeWithMargins.x < marginX)
                {
                    return false;
                }
                if ((sizeWithMargins.y + sizeWithMargins.height) > (Screen.height - marginY))
                {
                    return false;
                }
                if (sizeWithMargins.y < marginY)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Covers the same area as m_Rect but with the height negated, which flips the texture
            /// vertically compared with a plain draw; the alpha is the fade progress.
            /// </summary>
            public void Draw(float transparency)
            {
                Rect drawnRect = m_Rect;
                drawnRect.y += drawnRect.height;
                drawnRect.height *= -1;
                Color tintColor = new Color(0.5f, 0.5f, 0.5f, transparency);
                Graphics.DrawTexture(drawnRect, m_Texture.texture, new Rect(0, 0, 1, 1), 0, 0, 0, 0, tintColor);
            }

            /// <summary>
            /// Only the frame widget is grown this way; the scale doubles each step, so it is
            /// always a power of two.
            /// </summary>
            public void DoubleSizeUntilBigEnough()
            {
                while (IsRectTooSmallForScreen(m_Rect))
                {
                    scale *= 2;
                    m_Rect = CalculateRect();
                }
            }

            /// <summary>
            /// Returns a rect twice as wide and tall with the same centre; for example, x 350 and
            /// width 100 become x 300 and width 200.
            /// </summary>
            private static Rect DoubleSize(Rect inrect)
            {
                Rect originalRect = inrect;
                inrect.width *= 2;
                inrect.height *= 2;
                inrect.x -= (originalRect.width / 2);
                inrect.y -= (originalRect.height / 2);
                return inrect;
            }

            /// <summary>
            /// Returns true only when a callback exists and the point is inside; a Vector2 click
            /// position arrives here with z equal to 0.
            /// </summary>
            public bool HandleClick(Vector3 position)
            {
                if (m_ClickCallback == null)
                {
                    return false;
                }
                if (RectContains(position))
                {
                    m_ClickCallback();
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Points on the edges count as inside.
            /// </summary>
            private bool RectContains(Vector3 position)
            {
                if (position.x < m_Rect.xMin)
                {
                    return false;
                }
                if (position.x > m_Rect.xMax)
                {
                    return false;
                }
                if (position.y < m_Rect.yMin)
                {
                    return false;
                }
                if (position.y > m_Rect.yMax)
                {
                    return false;
                }
                return true;
            }
        }
    }
}
