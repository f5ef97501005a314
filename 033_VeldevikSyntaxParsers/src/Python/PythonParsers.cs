/*
 * Two parser subclasses that differ only in which semantic model their CreateSemanticModel
 * override returns. IronPythonParser derives from PythonNETParser and replaces its override, so it
 * inherits everything else. Both classes name the same embedded bitmap, which is located relative
 * to ToolboxImageHelper's type.
 */
#nullable enable

using System.ComponentModel;
using System.Drawing;
using Veldevik.Syntax.Parsers.Advanced.Python;
using Veldevik.Syntax.Parsers.Python.SemanticModel;

namespace Veldevik.Syntax.Parsers.Python
{
    /// <include file='doc/Parsers/Python/IronPythonParser.xml' path='IronPythonParser_class/class/*' />
    [ToolboxBitmap(typeof(ToolboxImageHelper), "Images.PythonNETParser.Icon.bmp")]
    public class IronPythonParser : PythonNETParser
    {
        /// <include file='doc/Parsers/Python/IronPythonParser.xml' path='IronPythonParser_class/constructor/*' />
        public IronPythonParser()
        {
        }

        /// <inheritdoc/>
        protected override IPythonSemanticModel CreateSemanticModel()
        {
            // Replaces the PythonNETParser override, so this class yields an IronPython model
            // rather than a PythonNET one.
            return new IronPythonSemanticModel();
        }
    }

    /// <include file='doc/Parsers/Python/PythonNETParser.xml' path='PythonNETParser_class/class/*' />
    [ToolboxItem(true)]
    [ToolboxBitmap(typeof(ToolboxImageHelper), "Images.PythonNETParser.Icon.bmp")]
    public class PythonNETParser : PythonParser
    {
        /// <include file='doc/Parsers/Python/PythonNETParser.xml' path='PythonNETParser_class/constructor/*' />
        public PythonNETParser()
        {
        }

        /// <inheritdoc/>
        protected override IPythonSemanticModel CreateSemanticModel()
        {
            // A new model object is created on each call.
            return new PythonNETSemanticModel();
        }
    }
}
