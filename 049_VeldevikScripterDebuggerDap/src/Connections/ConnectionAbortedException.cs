using System;

namespace Veldevik.Scripter.Debugger.Dap.Connections;

/// <summary>
/// The exception that is thrown when the connection has been (gracefully) aborted.
/// </summary>
[Serializable]
public sealed class ConnectionAbortedException : OperationCanceledException
{
#pragma warning disable RCS1128 // Use coalesce expression instead of 'if'
    /// <summary>ConnectionAbortedException</summary>
    public ConnectionAbortedException()
        : this("The connection was aborted") { }

    /// <summary>ConnectionAbortedException</summary>
    /// <param name="message">message</param>
    public ConnectionAbortedException(string message)
        : base(message) { }

    /// <summary>ConnectionAbortedException</summary>
    /// <param name="message">message</param>
    /// <param name="inner">inner</param>
    public ConnectionAbortedException(string message, Exception inner)
        : base(message, inner) { }

    /// <summary>
    /// Deserialization constructor used for this [Serializable] type; private suffices because the
    /// class is sealed. As an OperationCanceledException, an aborted connection is caught by code
    /// that handles cancellation.
    /// </summary>
    private ConnectionAbortedException(
        System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context
    )
        : base(info, context) { }
#pragma warning restore RCS1128 // Use coalesce expression instead of 'if'
}
