/*
 * Provides the default debugger UI commands for DebuggerUIController. Evaluation opens an
 * EvaluateDialog bound to the debugger, and watches added in that dialog are sent to the panels
 * captured when the object was created.
 */
using Veldevik.Scripter.Debugger;
using Veldevik.Scripter.Debugger.UI.MitaVo;
using MitaVo;

namespace Veldevik.Scripter.Integration.MitaVo
{
    internal class DefaultDebuggerUIControllerCommands : DefaultDebuggerUICommands
    {
        private readonly IDebuggerPanels? panels;

        public DefaultDebuggerUIControllerCommands(
            IDebuggerPanels? panels,
            IScriptDebuggerBase? debugger)
            : base(debugger)
        {
            this.panels = panels;
        }

        protected override bool EvaluateCore(bool evaluateCurrentException)
        {
            // Without a debugger, false is returned and no dialog is shown.
            if (Debugger == null)
                return false;
            var dlg = new EvaluateDialog();
            dlg.Debugger = Debugger;
            dlg.EvaluateCurrentException = evaluateCurrentException;
            dlg.WatchAdded += Dialog_WatchAdded;
            // Shown without blocking; the dialog is disposed once it has closed.
            dlg.ShowDialogAsync(null, _ => dlg.Dispose());
            // Returns true as soon as the dialog is shown, without waiting for it to close.
            return true;
        }

        private void Dialog_WatchAdded(object? sender, WatchAddedEventArgs e)
        {
            // Empty expressions are ignored; when panels or their Watches panel are null, the
            // watch is dropped.
            if (e.Expression != null && e.Expression != string.Empty)
            {
                panels?.Watches?.AddWatch(e.Expression);
                panels?.FocusPanel(DebuggerPanelKinds.Watches);
            }
        }
    }
}
