/*
 * Declares a disposable log sink that takes one log record per call.
 */
using System;

using Veldevik.ExtensibilityStudio.ProjectConverter.Upgrade.Log;

namespace Veldevik.ExtensibilityStudio.ProjectConverter.Upgrade.Log
{
    internal interface ILogger : IDisposable
    {
        void Log(LogRecord record);
    }
}
