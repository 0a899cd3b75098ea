namespace UnityEngine.Cloud
{
    /// <summary>
    /// Writes through the engine's console.
    /// </summary>
    internal class Log : ILog
    {
        public void LogError(string message)
        {
            Debug.LogError(message);
        }

        public void LogDebug(string logMessage)
        {
            Debug.Log(logMessage);
        }
    }
}
