using System.Collections;

namespace UnityEngine.Cloud
{
    /// <summary>
    /// Runs coroutines for classes that are not engine objects, on one engine object that is made
    /// once and kept across scenes.
    /// </summary>
    internal static class CoroutineManager
    {
        private static MonoBehaviour s_Runner;

        public static void StartCoroutine(IEnumerator routine)
        {
            if (s_Runner == null)
            {
                var gameObject = new GameObject("CoroutineManager");
                Object.DontDestroyOnLoad(gameObject);
                s_Runner = gameObject.AddComponent<Runner>();
            }
            s_Runner.StartCoroutine(routine);
        }

        private class Runner : MonoBehaviour
        {
        }
    }
}
