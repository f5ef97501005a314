/*
 * Handles the comma-separated format specifiers appended to watch expressions, as in "obj, static,
 * hidden". The part before the first comma is the expression, and each later part is a specifier.
 */
using System;
using System.Linq;

namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    internal static class EvaluationFormatSpecifiersService
    {
        public static bool IsSpecifierPresent(string expression, string specifier)
        {
            // Empty pieces are dropped and the rest trimmed, so "obj,, raw " contains "raw"; the
            // first piece is never compared.
            var formatSpecifiers = expression.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(x => x.Trim());
            return formatSpecifiers.Any(x => x == specifier);
        }

        public static string AddSpecifier(string expression, string specifier)
        {
            return expression + ", " + specifier;
        }

        public static string RemoveAllSpecifiers(string expression)
        {
            // Cuts at the first comma, so "obj, static, hidden" gives "obj"; text without a comma
            // comes back unchanged.
            var index = expression.IndexOf(',');
            if (index == -1)
            {
                return expression;
            }

            return expression.Substring(0, index);
        }
    }
}
