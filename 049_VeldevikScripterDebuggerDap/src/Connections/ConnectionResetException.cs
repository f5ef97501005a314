using System;
using System.IO;

namespace Veldevik.Scripter.Debugger.Dap.Connections;

/// <summary>
/// The exception that is thrown when the connection has been reset.
/// </summary>
[Serializable]
public sealed class ConnectionResetException : IOException
{
#pragma warning disable RCS1128 // Use coalesce expression instead of 'if'
    /// <summary>ConnectionResetException</summary>
    public ConnectionResetException()
        : this("The connection was reset") { }

    /// <summary>ConnectionResetException</summary>
    /// <param name="message">message</param>
    public ConnectionResetException(string message)
        : base(message) { }

    /// <summary>ConnectionResetException</summary>
    /// <param name="message">message</param>
    /// <param name="inner">inner</param>
    public ConnectionResetException(string message, Exception inner)
        : base(message, inner) { }

    /// <summary>
    /// Deserialization constructor used for this [Serializable] type; private suffices because the
    /// class is sealed. As an IOException, a reset connection is caught by code that handles stream
    /// errors.
    /// </summary>
    private ConnectionResetException(
        System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context
    )
        : base(info, context) { }
#pragma warning restore RCS1128 // Use coalesce expression instead of 'if'
}
