/*
 * Pairs a name with a host object; AddGlobalItemsToScope binds each Obj as a variable under its
 * Name in every new script scope.
 */
using Veldevik.Common.Python;

namespace Veldevik.Scripter.IronPython
{
    public class ScriptGlobalItem : IScriptGlobalItem
    {
        public ScriptGlobalItem(string name, object obj)
        {
            this.Name = name;
            this.Obj = obj;
        }

        public virtual string Name { get; set; }

        public virtual object Obj { get; set; }
    }
}
