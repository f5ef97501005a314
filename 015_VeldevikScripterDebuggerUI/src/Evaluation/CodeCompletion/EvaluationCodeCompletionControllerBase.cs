using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.UI.Evaluation.CodeCompletion
{
    /// <summary>
    /// Code completion in an expression box, independent of the UI toolkit: asks the debugger's
    /// <see cref="ICodeCompletionService"/> (for the paused position) for members after a trigger
    /// character or Ctrl+Space, and for parameter info after '(' or ','. A debugger without a
    /// completion service offers none.
    /// </summary>
    public abstract class EvaluationCodeCompletionControllerBase : IDisposable
    {
        private Task<ICodeCompletionService> serviceTask;
        private ParameterInfoSymbol parameterInfoSymbol;

        /// <summary>
        /// The dialog or panel that hosts the expression box.
        /// </summary>
        public interface ISite
        {
            /// <summary>
            /// The expression the box holds.
            /// </summary>
            string GetInitialExpression(string key);

            Task EvaluateCurrentExpressionAsync();

            void Close();
        }

        protected EvaluationCodeCompletionControllerBase(ISite site, IScriptDebuggerBase debugger)
        {
            Site = site;
            Debugger = debugger;
        }

        /// <summary>
        /// How long typing must pause before completion is offered.
        /// </summary>
        public TimeSpan CompletionDelay { get; set; } = TimeSpan.FromMilliseconds(300);

        public KeyConfiguration KeyConfiguration { get; set; } = new KeyConfiguration();

        /// <summary>
        /// Set after Escape closed the list; Ctrl+Space clears it.
        /// </summary>
        public bool DisableCodeCompletion { get; set; }

        /// <summary>
        /// True while the completion list is shown (Escape closes it, not the dialog).
        /// </summary>
        public bool IsActive => IsCodeCompletionPopupVisible;

        protected ISite Site { get; }

        protected IScriptDebuggerBase Debugger { get; }

        protected abstract bool IsCodeCompletionPopupVisible { get; }

        protected abstract bool IsExpressionTextBoxFocused { get; }

        protected abstract string ExpressionText { get; set; }

        protected abstract int CursorPositionInExpression { get; set; }

        /// <summary>
        /// Puts the completion in place of the identifier part before the caret.
        /// </summary>
        public void CompleteExpression(string item)
        {
            string text = ExpressionText ?? string.Empty;
            int caret = Math.Min(Math.Max(CursorPositionInExpression, 0), text.Length);
            int start = caret;
            while (start > 0 && (char.IsLetterOrDigit(text[start - 1]) || text[start - 1] == '_'))
                start--;

            ExpressionText = text.Substring(0, start) + item + text.Substring(caret);
            CursorPositionInExpression = start + item.Length;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Runs after typing paused: refreshes an open list and reacts to the last typed character.
        /// </summary>
        protected void DoCodeCompletion()
        {
            if (IsCodeCompletionPopupVisible)
                TryShowCodeCompletion(false);
            TryShowCodeCompletionDependingOnPressedKey();
        }

        protected abstract void TryShowCodeCompletionDependingOnPressedKey();

        protected void TryShowCodeCompletionDependingOnPressedKey(char pressedKey)
        {
            if (DisableCodeCompletion || !IsExpressionTextBoxFocused)
                return;

            if (KeyConfiguration.CompletionTriggerCharacters.IndexOf(pressedKey) >= 0)
                TryShowCodeCompletion(false);
            else if (KeyConfiguration.ParameterInfoTriggerCharacters.IndexOf(pressedKey) >= 0)
                TryShowParameterInfo();
            else if (pressedKey == ')')
                HideParameterInfoTooltip();
        }

        /// <summary>
        /// Shows the members the service offers at the caret; hides the list when there are none.
        /// </summary>
        protected async void TryShowCodeCompletion(bool explicitRequest)
        {
            var service = await GetCodeCompletionServiceAsync();
            if (service == null)
                return;

            var items = (await service.GetCompletionsAsync(ExpressionText, CursorPositionInExpression))?.ToList();
            if (items == null || items.Count == 0)
            {
                if (IsCodeCompletionPopupVisible)
                    HideCodeCompletionPopup();
                return;
            }

            SetCodeCompletionPopupItemsCore(items);
            if (!IsCodeCompletionPopupVisible)
                ShowCodeCompletionPopup();
        }

        protected async void TryShowParameterInfo()
        {
            var service = await GetCodeCompletionServiceAsync();
            if (service == null)
                return;

            parameterInfoSymbol = await service.GetParameterInfoAsync(ExpressionText, CursorPositionInExpression);
            if (parameterInfoSymbol == null)
                HideParameterInfoTooltip();
            else
                ShowParameterInfoTooltip(parameterInfoSymbol);
        }

        /// <summary>
        /// Moves the parameter info to the previous (-1) or next (+1) overload.
        /// </summary>
        protected void ChangeParameterInfoCurrentSymbol(int change)
        {
            var symbol = parameterInfoSymbol;
            if (symbol == null || symbol.SymbolsCount == 0)
                return;

            int index = Math.Min(Math.Max(symbol.CurrentSymbolIndex + change, 0), symbol.SymbolsCount - 1);
            parameterInfoSymbol = new ParameterInfoSymbol(symbol.DisplayText, symbol.SymbolDescription,
                symbol.ParameterDescription, index, symbol.SymbolsCount);
            ShowParameterInfoTooltip(parameterInfoSymbol);
        }

        protected virtual void HideCodeCompletionPopup()
        {
        }

        protected abstract void HideParameterInfoTooltip();

        protected abstract void ShowParameterInfoTooltip(ParameterInfoSymbol symbol);

        protected abstract void SetCodeCompletionPopupItemsCore(IEnumerable<Symbol> items);

        protected abstract void ShowCodeCompletionPopup();

        /// <summary>
        /// The service for the position the debugger is paused at; asked once.
        /// </summary>
        private Task<ICodeCompletionService> GetCodeCompletionServiceAsync()
        {
            if (serviceTask == null)
            {
                serviceTask = Debugger?.ExpressionEvaluator == null || !Debugger.IsStarted
                    ? Task.FromResult<ICodeCompletionService>(null)
                    : GetServiceCoreAsync();
            }

            return serviceTask;
        }

        private async Task<ICodeCompletionService> GetServiceCoreAsync()
        {
            var position = await Debugger.GetExecutionPositionAsync();
            return Debugger.ExpressionEvaluator.GetCodeCompletionService(position, KeyConfiguration);
        }
    }
}
