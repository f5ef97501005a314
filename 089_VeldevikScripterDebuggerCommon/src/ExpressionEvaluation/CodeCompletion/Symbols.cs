using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion
{
    /// <summary>
    /// Kind of a completion symbol (one completion image each).
    /// </summary>
    public enum SymbolKind
    {
        Namespace,
        Struct,
        Field,
        Constant,
        Class,
        Delegate,
        Event,
        GenericParameter,
        Interface,
        Keyword,
        LocalOrParameter,
        Method,
        Property,
    }

    /// <summary>
    /// The documentation of a symbol.
    /// </summary>
    public class SymbolDocumentation
    {
        public SymbolDocumentation(string definition, string summary)
        {
            Definition = definition;
            Summary = summary;
        }

        /// <summary>
        /// Gets the declaration text.
        /// </summary>
        public string Definition { get; }

        /// <summary>
        /// Gets the summary text.
        /// </summary>
        public string Summary { get; }
    }

    /// <summary>
    /// A completion list entry; its documentation is computed when first read.
    /// </summary>
    public class Symbol
    {
        public Symbol(string name, SymbolKind kind, Func<SymbolDocumentation> documentation = null)
        {
            Name = name;
            Kind = kind;
            Documentation = new Lazy<SymbolDocumentation>(documentation ?? (() => null));
        }

        public string Name { get; }

        public SymbolKind Kind { get; }

        public Lazy<SymbolDocumentation> Documentation { get; }

        public override string ToString() => Name;
    }

    /// <summary>
    /// Parameter info of a call: the overload shown among <see cref="SymbolsCount"/> and the
    /// texts that describe it and its current parameter.
    /// </summary>
    public class ParameterInfoSymbol
    {
        public ParameterInfoSymbol(string displayText, string symbolDescription, string parameterDescription, int currentSymbolIndex, int symbolsCount)
        {
            DisplayText = displayText;
            SymbolDescription = symbolDescription;
            ParameterDescription = parameterDescription;
            CurrentSymbolIndex = currentSymbolIndex;
            SymbolsCount = symbolsCount;
        }

        public string DisplayText { get; }

        public string SymbolDescription { get; }

        public string ParameterDescription { get; }

        public int CurrentSymbolIndex { get; }

        public int SymbolsCount { get; }
    }

    /// <summary>
    /// Keys that open and commit completion in an expression editor.
    /// </summary>
    public class KeyConfiguration
    {
        /// <summary>
        /// Gets or sets the characters that open the member list.
        /// </summary>
        public string CompletionTriggerCharacters { get; set; } = ".";

        /// <summary>
        /// Gets or sets the characters that open parameter info.
        /// </summary>
        public string ParameterInfoTriggerCharacters { get; set; } = "(,";
    }

    /// <summary>
    /// Code completion inside expressions evaluated at a paused position.
    /// </summary>
    public interface ICodeCompletionService
    {
        Task<IEnumerable<Symbol>> GetCompletionsAsync(string text, int caretPosition, CancellationToken cancellationToken = default);

        Task<ParameterInfoSymbol> GetParameterInfoAsync(string text, int caretPosition, CancellationToken cancellationToken = default);
    }
}
