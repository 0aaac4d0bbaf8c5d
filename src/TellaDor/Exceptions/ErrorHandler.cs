/*
 * An error-handler contract and an implementation that writes each error to the Unity error log.
 */
using TellaDor.Services;
using UnityEngine;

namespace TellaDor.Exceptions
{
    public interface IErrorHandler
    {
        void HandleError(IService source, int code, int severity, string message);
    }
}

namespace TellaDor.Logging
{
    // Logs a service's error with its code and severity.
    public class ErrorHandler : TellaDor.Exceptions.IErrorHandler
    {
        /// <summary>
        /// A null source is tagged "Error", e.g. "[Error] error 5 (severity 2): text".
        /// </summary>
        public void HandleError(IService source, int code, int severity, string message) =>
            Debug.LogError($"[{source?.ServiceName ?? "Error"}] error {code} (severity {severity}): {message}");
    }
}
