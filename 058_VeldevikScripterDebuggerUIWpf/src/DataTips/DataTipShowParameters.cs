/*
 * Bundles the inputs needed to show a data tip: the owner edit control, the debugger, the
 * expression, a popup position and the evaluation mode, plus an optional parent tip, custom
 * painter and two callbacks. Every value is set once in the constructor and exposed through
 * private setters, so an instance cannot change after it is built. The optional arguments default
 * to Value mode and null for the rest.
 */
namespace Veldevik.Scripter.Debugger.UI.Wpf.DataTips
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Veldevik.Scripter.Debugger.ExpressionEvaluation;
    using Veldevik.Scripter.Debugger.UI.Wpf.DataTips.Painting;

    public class DataTipShowParameters
    {
        public DataTipShowParameters(
            Control ownerEditControl,
            IScriptDebuggerBase debugger,
            string expression,
            Point popupClientPosition,
            DataTipEvaluationMode evaluationMode = DataTipEvaluationMode.Value,
            IDataTip ownerDataTip = null,
            DataTipPainter customPainter = null,
            Action popupShownCallback = null,
            Func<bool> confirmPopupDisplayCallback = null)
        {
            this.OwnerEditControl = ownerEditControl;
            this.Debugger = debugger;
            this.Expression = expression;
            this.PopupClientPosition = popupClientPosition;
            this.EvaluationMode = evaluationMode;
            this.OwnerDataTip = ownerDataTip;
            this.CustomPainter = customPainter;
            this.PopupShownCallback = popupShownCallback;
            this.ConfirmPopupDisplayCallback = confirmPopupDisplayCallback;
        }

        public Control OwnerEditControl { get; private set; }

        public IScriptDebuggerBase Debugger { get; private set; }

        public string Expression { get; private set; }

        public Point PopupClientPosition { get; private set; }

        public DataTipEvaluationMode EvaluationMode { get; private set; }

        /// <summary>
        /// Null for a top-level tip, which also ends the owner walk in the context menu.
        /// </summary>
        public IDataTip OwnerDataTip { get; private set; }

        public DataTipPainter CustomPainter { get; private set; }

        public Action PopupShownCallback { get; private set; }

        public Func<bool> ConfirmPopupDisplayCallback { get; private set; }
    }
}
