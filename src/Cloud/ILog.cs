/*
 * Logging contract with separate calls for error messages and debug messages.
 */
namespace UnityEngine.Cloud
{
    internal interface ILog {
        void LogError(string message);
        void LogDebug(string logMessage);
    }
}
