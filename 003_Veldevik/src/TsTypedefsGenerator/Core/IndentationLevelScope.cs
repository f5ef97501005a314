/*
 * Disposable token whose Dispose asks its ScriptBuilder to drop this scope's indentation level, so
 * it fits using blocks.
 */
using System;

namespace Veldevik.TsTypedefsGenerator.Core
{
    public class IndentationLevelScope : IDisposable
    {
        private ScriptBuilder _sb;

        internal IndentationLevelScope(ScriptBuilder sb)
        {
            _sb = sb;
        }

        public void Dispose()
        {
            _sb.DecreaseIndentation(this);
        }
    }
}
