/*
 * Cleans up type-check diagnostics. It removes errors reported in .d.ts files and every diagnostic
 * from VeldevikSystemSupport.ts, and it lowers errors whose code is in SemanticErrorCodes to
 * warnings. The code list starts as just 2339 and is a settable static, so changing it affects all
 * later processing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Veldevik.Common.TypeScript.Types;

namespace Veldevik.Common.TypeScript.Compiler {
    public static class TsCompilationDiagnosticsService {
        static TsCompilationDiagnosticsService() {
            SemanticErrorCodes = new[] { 2339 };
        }
        // Filter out internal error messages.
        public static IEnumerable<Diagnostic> ProcessTypeCheckErrors(IEnumerable<Diagnostic> input) {
            // Filtering runs before the downgrade, so an error in a .d.ts file is dropped rather
            // than downgraded. For example, an Error with code 2339 in app.ts comes out as a
            // Warning, and the same error in lib.d.ts is removed.
            return input
                .Where(x => !IsFromTypedefFile(x) && !IsFromSystemSupportCode(x))
                .Select(x => IsSemanticError(x) ? x.WithCategory(DiagnosticCategory.Warning) : x);
        }

        static bool IsFromSystemSupportCode(Diagnostic d) {
            return d.FilePath != null && Path.GetFileName(d.FilePath).Equals("VeldevikSystemSupport.ts", System.StringComparison.OrdinalIgnoreCase);
        }

        static bool IsFromTypedefFile(Diagnostic d) {
            // Only Error-category entries are removed here, so warnings from .d.ts files still
            // pass through.
            return d.Category == DiagnosticCategory.Error && d.FilePath?.EndsWith(".d.ts", System.StringComparison.OrdinalIgnoreCase) == true;
        }

        static bool IsSemanticError(Diagnostic d) {
            return d.Category == DiagnosticCategory.Error && SemanticErrorCodes.Any(x => x == d.Code);
        }

        public static int[] SemanticErrorCodes { get; set; }
    }
}
