/*
 * Pairs a name with the object a script exposes under it.
 */
namespace Veldevik.Common.Python
{
    public interface IScriptGlobalItem
    {
        string Name { get; set; }

        object Obj { get; set; }
    }
}
