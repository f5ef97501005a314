/*
 * Conversions between LSP protocol values and the editor's: LSP positions are (line, character),
 * editor points are (X = character, Y = line).
 */
using System.Drawing;
using Veldevik.Common;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using LspRange = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace Veldevik.Syntax.Parsers.Lsp.Detail
{
    public static class LspConverters
    {
        public static Point LspPositionToPoint(this Position value)
        {
            return new Point(value.Character, value.Line);
        }

        public static Position PointToLspPosition(this Point value)
        {
            return new Position(value.Y, value.X);
        }

        public static IRange LspRangeToRange(this LspRange value)
        {
            return new Veldevik.Common.Range(value.Start.LspPositionToPoint(), value.End.LspPositionToPoint());
        }

        public static IFileRange LspLocationToFileRange(this Location value, string sourceText)
        {
            return new FileRange(
                value.Range.Start.LspPositionToPoint(),
                value.Range.End.LspPositionToPoint(),
                value.Uri.GetFileSystemPath(),
                sourceText);
        }

        public static SymbolLocation LspLocationToSymbolLocation(this LocationOrLocationLink value)
        {
            // A location link points at its target selection range (the symbol's name).
            var uri = value.IsLocation ? value.Location!.Uri : value.LocationLink!.TargetUri;
            var start = value.IsLocation ? value.Location!.Range.Start : value.LocationLink!.TargetSelectionRange.Start;
            return new SymbolLocation
            {
                FileName = uri.GetFileSystemPath(),
                Line = start.Line,
                Column = start.Character,
            };
        }

        public static string? LspDiagnosticCodeToString(this DiagnosticCode value)
        {
            return value.IsString ? value.String : value.Long.ToString();
        }

        public static SyntaxErrorType LspSeverityToErrorType(this DiagnosticSeverity value)
        {
            switch (value)
            {
                case DiagnosticSeverity.Error:
                    return SyntaxErrorType.Error;
                case DiagnosticSeverity.Warning:
                    return SyntaxErrorType.Warning;
                case DiagnosticSeverity.Hint:
                    return SyntaxErrorType.Hint;
                default:
                    return SyntaxErrorType.Information;
            }
        }

        public static IOutlineRange LspFoldingRangeToOutlineRange(this FoldingRange value)
        {
            // A folding range without characters runs from the start of its first line to the end
            // of its last line.
            return new OutlineRange(
                new Point(value.StartCharacter ?? 0, value.StartLine),
                new Point(value.EndCharacter ?? 0, value.EndLine),
                0,
                value.CollapsedText ?? SyntaxConsts.OutlineText);
        }
    }
}
