/*
 * Makes the editor view host a DebugCodeEdit, which CreateEditor supplies and the Editor property
 * returns cast to that type.
 */
using Veldevik.Editor;
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Integration.MitaVo;
using MitaVo;

namespace Veldevik.Scripter.Integration.MAUI;

public class DebugCodeEditView : SyntaxEditView
{
    public new DebugCodeEdit Editor => (DebugCodeEdit)base.Editor;

    protected override SyntaxEdit CreateEditor()
    {
        return new DebugCodeEdit();
    }
}
