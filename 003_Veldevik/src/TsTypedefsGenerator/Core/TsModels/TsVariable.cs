/*
 * Module member holding a variable name and its TsType; the base is built from type.Type with a
 * fresh TypeGenerationAdditionalInfo(null).
 */
using System.Diagnostics;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
    [DebuggerDisplay("TsVariable - Name: { VariableName }, Type: {Type}")]
    public class TsVariable : TsModuleMember
    {
        public TsVariable(string name, TsType type) : base(type.Type, new TypeGenerationAdditionalInfo(null))
        {
            this.VariableName = name;
            this.VariableType = type;
        }

        public string VariableName { get; }

        /// <summary>
        /// Setting this later does not change the CLR type already passed to the base.
        /// </summary>
        public TsType VariableType { get; set; }
    }
}
