/*
 * Immutable set of inputs for showing a data tip: the control it appears over, the debugger used
 * for evaluation, the expression, and a position in that control's client coordinates. It also
 * holds the evaluation mode (Value by default), the owning data tip for nested popups (null at top
 * level) and an optional painter that replaces the default one when not null.
 */
using System.Drawing;
using System.Windows.Forms;
using Veldevik.Scripter.Debugger.UI.DataTips.Painting;

namespace Veldevik.Scripter.Debugger.UI.DataTips
{
    public class DataTipShowParameters
    {
        public DataTipShowParameters(Control ownerEditControl, IScriptDebuggerBase debugger, 
            string expression, Point popupClientPosition, 
            DataTipEvaluationMode evaluationMode = DataTipEvaluationMode.Value, 
            IDataTip ownerDataTip = null, DataTipPainter customPainter = null)
        {
            OwnerEditControl = ownerEditControl;
            Debugger = debugger;
            Expression = expression;
            PopupClientPosition = popupClientPosition;
            EvaluationMode = evaluationMode;
            OwnerDataTip = ownerDataTip;
            CustomPainter = customPainter;
        }

        public Control OwnerEditControl { get; private set; }

        public IScriptDebuggerBase Debugger { get; private set; }

        public string Expression { get; private set; }

        public Point PopupClientPosition { get; private set; }

        public DataTipEvaluationMode EvaluationMode { get; private set; }

        public IDataTip OwnerDataTip { get; private set; }
        public DataTipPainter CustomPainter { get; private set; }
    }
}
