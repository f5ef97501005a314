/*
 * Bit flags for socket connection behaviour, one bit each, combined with bitwise OR; None is zero.
 */
using System;

namespace Veldevik.Scripter.Debugger.Dap.Connections;

[Flags]
public enum SocketConnectionOptions
{
    None = 0,
    ZeroLengthReads = 1 << 0,
    InlineReads = 1 << 1,
    InlineWrites = 1 << 2,
    InlineConnect = 1 << 3
}
