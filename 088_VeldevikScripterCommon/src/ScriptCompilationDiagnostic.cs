using System;

namespace Veldevik.Scripter
{
    /// <summary>
    /// A compilation error or warning of a script: where it is and what it says.
    /// </summary>
    public struct ScriptCompilationDiagnostic : IEquatable<ScriptCompilationDiagnostic>
    {
        /// <summary>
        /// The empty diagnostic, used where no diagnostic is selected.
        /// </summary>
        public static readonly ScriptCompilationDiagnostic Zero = default(ScriptCompilationDiagnostic);

        /// <summary>
        /// Gets or sets the diagnostic text.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the error code or the source text the diagnostic is about.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the file the diagnostic is in.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the line, counted from 1 (0 when unknown).
        /// </summary>
        public int Line { get; set; }

        /// <summary>
        /// Gets or sets the column, counted from 1 (0 when unknown).
        /// </summary>
        public int Column { get; set; }

        /// <summary>
        /// Gets or sets the severity.
        /// </summary>
        public ScriptCompilationDiagnosticKind Kind { get; set; }

        /// <summary>
        /// Gets or sets data attached by the producer; a boxed <c>true</c> marks a diagnostic that
        /// belongs to a script source file.
        /// </summary>
        public object UserData { get; set; }

        /// <summary>
        /// Gets a value indicating whether this is the empty diagnostic.
        /// </summary>
        public bool IsEmpty => Equals(Zero);

        public bool Equals(ScriptCompilationDiagnostic other)
        {
            return Message == other.Message && Code == other.Code && FileName == other.FileName
                && Line == other.Line && Column == other.Column && Kind == other.Kind
                && Equals(UserData, other.UserData);
        }

        public override bool Equals(object obj) => obj is ScriptCompilationDiagnostic d && Equals(d);

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = Message?.GetHashCode() ?? 0;
                hash = hash * 31 + (FileName?.GetHashCode() ?? 0);
                hash = hash * 31 + Line;
                hash = hash * 31 + Column;
                return hash * 31 + (int)Kind;
            }
        }

        public static bool operator ==(ScriptCompilationDiagnostic a, ScriptCompilationDiagnostic b) => a.Equals(b);

        public static bool operator !=(ScriptCompilationDiagnostic a, ScriptCompilationDiagnostic b) => !a.Equals(b);

        public override string ToString()
        {
            return string.IsNullOrEmpty(FileName)
                ? $"({Line},{Column}): {Kind}: {Message}"
                : $"{FileName}({Line},{Column}): {Kind}: {Message}";
        }
    }
}
