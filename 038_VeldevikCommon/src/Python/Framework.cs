/*
 * Flags may combine, for example WindowsForms|Wpf is 6.
 */
using System;

namespace Veldevik.Common.Python
{
    [Flags]
    public enum Framework
    {
        None = 0,
        System = 1,
        WindowsForms = 2,
        Wpf = 4,
    }
}
