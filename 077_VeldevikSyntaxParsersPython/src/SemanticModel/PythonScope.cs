/*
 * Scope values are bit flags, so Instance and Static can combine into 3.
 */
using System;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    [Flags]
    public enum PythonScope
    {
        None = 0,
        Instance = 1,
        Static = 2,
    }
}
