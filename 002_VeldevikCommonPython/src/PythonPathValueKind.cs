/*
 * The installation paths Python's sysconfig reports (sysconfig.get_path names).
 */
namespace Veldevik.Common.Python
{
    public enum PythonPathValueKind
    {
        /// <summary>The standard library ("stdlib").</summary>
        StdLib,
        /// <summary>Pure Python packages, site-packages ("purelib").</summary>
        PureLib,
    }
}
