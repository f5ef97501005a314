/*
 * Turns a SystemTypeKind value into the TypeScript type name written into definitions.
 */
using System;

using Veldevik.TsTypedefsGenerator.Core.TsModels;

namespace Veldevik.TsTypedefsGenerator.Core.Extensions {
    /// <summary>
    /// Extension methods for SystemTypeKind enum
    /// </summary>
    public static class SystemTypeKindExtensions {
        /// <summary>
        /// Returns a string representing SystemTypeKind
        /// </summary>
        public static string ToTypeScriptString(this SystemTypeKind type) {
            switch (type) {
                case SystemTypeKind.Void: return "void";
                case SystemTypeKind.Date: return "Date";
                case SystemTypeKind.Bool: return "boolean";
                // Every other member uses its lowercased name, so a member named Number would give
                // number.
                default: return type.ToString().ToLower();
            }
        }
    }
}
