/*
 * Represents a .NET event as a field symbol whose type is the event's handler delegate type, with
 * its description taken from DescriptionHelper.
 */
using System.Reflection;

namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    public class IronPythonEventSymbol : PythonFieldSymbol
    {
        EventInfo eventInfo;

        public IronPythonEventSymbol(string name, IPythonSymbol containingSymbol, EventInfo eventInfo)
            : base(name, containingSymbol)
        {
            this.eventInfo = eventInfo;
            LoadSymbol();
        }

        protected virtual void LoadSymbol()
        {
            FieldType = IronPythonTypeSymbol.CreateFrom(eventInfo.EventHandlerType);
            Description = DescriptionHelper.GetDescription(eventInfo);
        }
    }
}
