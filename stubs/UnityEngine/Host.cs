// Stands in for the engine's objects and frame loop: coroutines run as the engine runs them, and the
// Host class holds the few calls that the host program makes in place of the engine (not engine API).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// There is one scene here, so nothing is unloaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>
        /// Nothing here holds engine memory, so nothing is released.
        /// </summary>
        public static void Destroy(Object obj)
        {
        }
    }

    public class GameObject : Object
    {
        public GameObject(string name)
        {
        }

        public T AddComponent<T>() where T : MonoBehaviour
        {
            return System.Activator.CreateInstance<T>();
        }
    }

    public class MonoBehaviour : Object
    {
        public void StartCoroutine(IEnumerator routine)
        {
            Host.s_Routines.Add(routine);
            Host.Resume(routine);
        }
    }

    public class WaitForEndOfFrame
    {
    }

    /// <summary>
    /// One draw of a frame, as Graphics.DrawTexture was called.
    /// </summary>
    public class Draw
    {
        public Rect screenRect { get; set; }

        public Texture2D texture { get; set; }

        public Color color { get; set; }
    }

    public static class Host
    {
        internal static readonly List<IEnumerator> s_Routines = new List<IEnumerator>();
        private static readonly List<Draw> s_Draws = new List<Draw>();

        /// <summary>
        /// The draws of the last frame run, bottom first.
        /// </summary>
        public static List<Draw> draws
        {
            get { return s_Draws; }
        }

        /// <summary>
        /// Resumes each routine whose wait is over (a yielded WWW once it is done), then those that
        /// wait for the end of this frame, which is when the draws are made.
        /// </summary>
        public static void RunFrame()
        {
            s_Draws.Clear();
            foreach (IEnumerator routine in s_Routines.ToArray())
            {
                WWW www = routine.Current as WWW;
                if (!(routine.Current is WaitForEndOfFrame) && (www == null || www.isDone))
                {
                    Resume(routine);
                }
            }
            foreach (IEnumerator routine in s_Routines.ToArray())
            {
                if (routine.Current is WaitForEndOfFrame)
                {
                    Resume(routine);
                }
            }
            Input.s_MouseDown = false;
        }

        /// <summary>
        /// Presses the left mouse button at a point, bottom-left origin, for the next frame.
        /// </summary>
        public static void Click(float x, float y)
        {
            Input.mousePosition = new Vector3(x, y, 0);
            Input.s_MouseDown = true;
        }

        public static void SetScreen(int width, int height, float dpi)
        {
            Screen.width = width;
            Screen.height = height;
            Screen.dpi = dpi;
        }

        public static void SetEditor(bool isEditor)
        {
            Application.isEditor = isEditor;
        }

        internal static void Resume(IEnumerator routine)
        {
            if (!routine.MoveNext())
            {
                s_Routines.Remove(routine);
            }
        }
    }
}
