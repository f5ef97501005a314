using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

namespace Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion
{
    /// <summary>
    /// Code completion in an expression box, independent of the controls that show it: asks the
    /// debugger's <see cref="ICodeCompletionService"/> (for the paused position) for members after a
    /// trigger character or Ctrl+Space and for parameter info after '(' or ','; the list shows the
    /// members that start with the identifier before the caret (SymbolDisplayCollectionService).
    /// A debugger without a completion service offers none.
    /// </summary>
    public abstract class EvaluationCodeCompletionControllerBase : IDisposable
    {
        private Task<ICodeCompletionService> serviceTask;
        private ParameterInfoSymbol parameterInfoSymbol;
        private List<Symbol> items;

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

        public SymbolDisplayCollectionService SymbolDisplayCollectionService { get; set; } = new SymbolDisplayCollectionService();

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
            int start = GetIdentifierStart(text, caret);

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
        /// Runs after typing paused: filters an open list by what was typed and reacts to the last
        /// typed character.
        /// </summary>
        protected void DoCodeCompletion()
        {
            if (IsCodeCompletionPopupVisible)
                SetCodeCompletionPopupItems();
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

            items = (await service.GetCompletionsAsync(ExpressionText, CursorPositionInExpression))?.ToList();
            SetCodeCompletionPopupItems();
            if (IsCodeCompletionPopupVisible || items == null || !GetCodeCompletionPopupItems().Any())
                return;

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
            items = null;
        }

        protected abstract void HideParameterInfoTooltip();

        protected abstract void ShowParameterInfoTooltip(ParameterInfoSymbol symbol);

        protected abstract void SetCodeCompletionPopupItemsCore(IEnumerable<Symbol> items);

        protected abstract IEnumerable<string> GetCodeCompletionPopupItems();

        protected abstract void ShowCodeCompletionPopup();

        private static int GetIdentifierStart(string text, int caret)
        {
            int start = caret;
            while (start > 0 && (char.IsLetterOrDigit(text[start - 1]) || text[start - 1] == '_'))
                start--;
            return start;
        }

        /// <summary>
        /// Gives the list the members matching the identifier before the caret, closest first;
        /// closes it when none match.
        /// </summary>
        private void SetCodeCompletionPopupItems()
        {
            if (items == null)
                return;

            string text = ExpressionText ?? string.Empty;
            int caret = Math.Min(Math.Max(CursorPositionInExpression, 0), text.Length);
            string typed = text.Substring(GetIdentifierStart(text, caret), caret - GetIdentifierStart(text, caret));

            var filtered = SymbolDisplayCollectionService.GetFilteredItems(items, typed);
            SetCodeCompletionPopupItemsCore(SymbolDisplayCollectionService.SortSymbols(filtered, typed, true).ToList());

            if (IsCodeCompletionPopupVisible && !GetCodeCompletionPopupItems().Any())
                HideCodeCompletionPopup();
        }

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
