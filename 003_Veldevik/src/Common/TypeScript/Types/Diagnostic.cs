/*
 * Holds one diagnostic from a TypeScript type check or compile, either built directly or read from
 * a dynamic JavaScript object by FromJs. FromJs takes the message from a plain string or from a
 * nested object, and passes the optional fields through ParserProxyHelpers. WithCategory derives a
 * changed copy, so instances stay unchanged once built.
 */
using System.Diagnostics;

using Veldevik.Common.TypeScript.Native;

namespace Veldevik.Common.TypeScript.Types
{
    /// <summary>
    /// Represents the Result of a type check or compile operation.
    /// See <see cref="Compiler.TypeCheckAsync"/>
    /// and <see cref="Compiler.CompileAsync"/>
    /// </summary>
    [DebuggerDisplay("{Code} {Message}")]
    public class Diagnostic
    {
        public Diagnostic(
            string? filePath,
            int code,
            string message,
            int? start,
            int? length,
            DiagnosticCategory category,
            int? lineIndex,
            int? columnIndex)
        {
            FilePath = filePath;
            Code = code;
            Message = message;
            Start = start;
            Length = length;
            Category = category;
            LineIndex = lineIndex;
            ColumnIndex = columnIndex;
        }

        /// <summary>
        /// Could be <see langword="null"/>.
        /// </summary>
        public string? FilePath { get; }

        public int Code { get; }

        public string Message { get; }

        public int? Start { get; }

        public int? Length { get; }

        public DiagnosticCategory Category { get; }

        public int? LineIndex { get; }

        public int? ColumnIndex { get; }

        public static Diagnostic FromJs(dynamic o)
        {
            string message;
            // The message text arrives either as a string or as an object with its own
            // messageText; in the second case only that one nested level is read.
            if (o.messageText is string)
            {
                message = o.messageText;
            }
            else
            {
                message = o.messageText.messageText;
            }

            // The category is cast to int and then to DiagnosticCategory, and an enum cast does
            // not check that the number is a defined member.
            return new Diagnostic(
                ParserProxyHelpers.ToNullable<string>(o.filePath),
                (int)o.code,
                message,
                ParserProxyHelpers.ToNullableValue<int>(o.start),
                ParserProxyHelpers.ToNullableValue<int>(o.length),
                (DiagnosticCategory)(int)o.category,
                ParserProxyHelpers.ToNullableValue<int>(o.lineIndex),
                ParserProxyHelpers.ToNullableValue<int>(o.columnIndex));
        }

        /// <summary>
        /// Builds a new instance with every other value copied, leaving this one as it was.
        /// </summary>
        public Diagnostic WithCategory(DiagnosticCategory value)
        => new Diagnostic(
            this.FilePath,
            this.Code,
            this.Message,
            this.Start,
            this.Length,
            value,
            this.LineIndex,
            this.ColumnIndex);
    }
}
