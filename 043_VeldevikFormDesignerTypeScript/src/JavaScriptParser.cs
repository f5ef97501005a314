using System;
using System.Collections.Generic;
using System.CodeDom;
using System.Linq;
using Veldevik.FormDesigner.WinForms;
using OldType = System.Type;
using System.Reflection;
using Veldevik.Common.TypeScript.Compiler;
using Veldevik.Common.TypeScript.Types;
using System.ComponentModel.Design;
using Veldevik.Common.TypeScript;
using System.Diagnostics;

namespace Veldevik.FormDesigner.TypeScript
{
    /// <summary>
    /// Parses JavaScrip language files.
    /// </summary>
    internal class JavaScriptParser : TypeScriptParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JavaScriptParser"/> class.
        /// </summary>
        /// <param name="referencedAssemblies">Referenced assemblies.</param>
        /// <param name="assemblyResources">Assembly resources.</param>
        /// <param name="project">Current <see cref="ITypeScriptProject" />.</param>
        public JavaScriptParser(DesignerReferencedAssemblies referencedAssemblies,
            IEnumerable<DesignerAssemblyResources> assemblyResources,
            ITypeScriptProject project)
            : base(referencedAssemblies, assemblyResources, project)
        {
        }

        /// <summary>
        /// Fixes the type of the ResourceManager in the type reference: TypeScriptResourceManager to
        /// System.ComponentModel.ComponentResourceManager.
        /// </summary>
        /// <param name="refType">The reference.</param>
        /// <returns>True if the type was changed, false if not.</returns>
        protected bool FixResourceManagerType(ref CodeTypeReference refType)
        {
            // Matches only the exact unqualified name. "TypeScriptResourceManager" becomes
            // "System.ComponentModel.ComponentResourceManager"; a qualified name is left
            // unchanged.
            var result = refType.BaseType == "TypeScriptResourceManager";
            if (result)
                refType = new CodeTypeReference("System.ComponentModel.ComponentResourceManager");

            return result;
        }

        protected override bool IsFieldOfCurrentClass(Symbol symbol)
        {
            // Using the declaration node avoids resolving the symbol
            // and type checking before the whole tree is ready.
            var cls = CurrentObject as CodeTypeDeclaration;
            var declaration = symbol.Declarations.FirstOrDefault();
            var parentPropertyName = declaration?.Parent?.Name?.EscapedText;
            // False when the current object is not a class, or when the first declaration's parent
            // has no name or a different name.
            return cls != null && !string.IsNullOrEmpty(parentPropertyName) && (cls.Name == parentPropertyName);
        }

        protected bool IsVoidType(CodeTypeReference refType)
        {
            // A missing type, "System.Void" or "void" all mean no declared type, which is how
            // untyped JavaScript variables arrive.
            return refType == null || refType.BaseType == "System.Void" || refType.BaseType == "void";
        }

        protected override bool ProcessStatement(Node node, out CodeStatement statement)
        {
            var result = base.ProcessStatement(node, out statement);
            if (result)
            {
                // When a variable has no type and is initialized with the new operator,
                // replace the resource manager type created in the script code.
                var variableDeclStatement = statement as CodeVariableDeclarationStatement;
                // Only untyped variables initialized with new are touched. For "let resources =
                // new TypeScriptResourceManager(...)" the declared type becomes
                // ComponentResourceManager, while the create expression keeps its own type.
                if (variableDeclStatement != null && IsVoidType(variableDeclStatement.Type) &&
                    variableDeclStatement.InitExpression is CodeObjectCreateExpression)
                {
                    var expr = variableDeclStatement.InitExpression as CodeObjectCreateExpression;
                    var createType = expr.CreateType;
                    var isResManager = FixResourceManagerType(ref createType);
                    if (isResManager)
                        variableDeclStatement.Type = createType;
                }
            }

            return result;
        }

        /// <inheritdoc />
        protected override bool ProcessPropertyDeclaration(Node node)
        {
            // The base handling runs first; this fallback covers only declarations the base
            // rejects.
            if (base.ProcessPropertyDeclaration(node))
                return true;

            // Declare variables - no types, no initializers, add to class.
            //
            // let a;
            if (node != null)
            {
                var name = node.GetName();
                if (!string.IsNullOrEmpty(name))
                {
                    // The field gets a name and attributes but no type and no initializer.
                    var field = new CodeMemberField();
                    field.Name = name;
                    field.Attributes = ConvertMemberAttributes(node);
                    var typeDeclaration = CurrentObject as CodeTypeDeclaration;
                    if (typeDeclaration != null)
                        typeDeclaration.Members.Add(field);
                    // Returns true even when the current object is not a class, so the declaration
                    // is consumed without adding a field.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Turns host.cast(Type, expr), the form JavaScriptCodeGenerator writes for casts, back
        /// into a cast expression. Any other call returns null.
        /// </summary>
        protected CodeCastExpression TryDetectHostCast(CodeMethodInvokeExpression invocationExpression)
        {
            if (invocationExpression == null) return null;
            if (invocationExpression.Method.MethodName != "cast") return null;
            var varRef = invocationExpression.Method.TargetObject as CodeVariableReferenceExpression;
            var fieldRef = invocationExpression.Method.TargetObject as CodeFieldReferenceExpression;
            string targetName = null;
            if (varRef != null) targetName = varRef.VariableName;
            else if (fieldRef != null) targetName = fieldRef.FieldName;
            if (targetName != "host") return null;
            CodeTypeReference destTypeRef;
            // When the type argument was parsed as a property on a type reference, it is rebuilt
            // by name; "Outer" plus property "Inner" gives "Outer.Inner".
            destTypeRef = (invocationExpression.Parameters[0] as CodeTypeReferenceExpression)?.Type;
            if (destTypeRef == null)
            {
                var property = invocationExpression.Parameters[0] as CodePropertyReferenceExpression;
                if (property != null)
                {
                    var propertyTypeReference = property.TargetObject as CodeTypeReferenceExpression;
                    if (propertyTypeReference != null)
                        destTypeRef = new CodeTypeReference(propertyTypeReference.Type.BaseType + "." + property.PropertyName);
                }
            }

            if (destTypeRef == null) return null;
            var castExpr = new CodeCastExpression();
            castExpr.Expression = invocationExpression.Parameters[1];
            castExpr.TargetType = destTypeRef;
            return castExpr;
        }

        /// <summary>
        /// Try detect host array maker.
        /// </summary>
        /// <param name="invocationExpression">Invocation expression.</param>
        /// <returns>Host array maker expression.</returns>
        protected CodeArrayCreateExpression TryDetectHostArray(CodeMethodInvokeExpression invocationExpression)
        {
            // Turns host.toArray(Type, [...]) or host.toArray(Type, new Array(n)) back into a typed
            // array creation. Returns null when the first argument is not a type reference or the
            // second is neither.
            if (invocationExpression == null) return null;
            var name = invocationExpression.Method.MethodName;
            if (name != "toArray") return null;
            var targetObject = invocationExpression.Method.TargetObject;
            var varRef = targetObject as CodeVariableReferenceExpression;
            var fieldRef = targetObject as CodeFieldReferenceExpression;
            string targetName = null;
            if (varRef != null)
                targetName = varRef.VariableName;
            else if (fieldRef != null)
                targetName = fieldRef.FieldName;
            if (targetName != "host") return null;
            CodeTypeReference itemType;
            itemType = (invocationExpression.Parameters[0] as CodeTypeReferenceExpression)?.Type;
            if (itemType == null)
            {
                var property = invocationExpression.Parameters[0] as CodePropertyReferenceExpression;
                var propertyTypeReference = property?.TargetObject as CodeTypeReferenceExpression;
                if (propertyTypeReference != null)
                    itemType = new CodeTypeReference(propertyTypeReference.Type.BaseType + "." + property.PropertyName);
            }

            if (itemType == null)
                return null;
            var arrayExpr = invocationExpression.Parameters[1] as CodeArrayCreateExpression;
            // "new Array(n)", written for an array given only by its size, gives an array of that
            // size.
            var sizedArray = invocationExpression.Parameters[1] as CodeObjectCreateExpression;
            if (arrayExpr == null && sizedArray != null && sizedArray.CreateType.BaseType == "Array" &&
                sizedArray.Parameters.Count == 1)
                arrayExpr = new CodeArrayCreateExpression { SizeExpression = sizedArray.Parameters[0] };
            if (arrayExpr != null)
                arrayExpr.CreateType = itemType;
            return arrayExpr;
        }

        /// <summary>
        /// Process the expression.
        /// </summary>
        /// <param name="dest">The destination.</param>
        /// <param name="expr">The expression.</param>
        /// <returns>
        /// True if success, false if not.
        /// </returns>
        protected override bool ProcessExpression(out CodeExpression dest, Node expr)
        {
            // Rewrites call expressions after the base conversion. A host cast is tried before a
            // host array, and both require the callee's target to be named "host".
            bool result = base.ProcessExpression(out dest, expr);
            if (!result) return result;
            // Cast operator
            if (result && expr.Kind == SyntaxKind.CallExpression)
            {
                var invocationExpr = dest as CodeMethodInvokeExpression;
                var castExpr = TryDetectHostCast(invocationExpr);
                if (castExpr != null)
                {
                    dest = castExpr;
                }
                else
                {
                    var arrayExpr = TryDetectHostArray(invocationExpr);
                    if (arrayExpr != null)
                    {
                        dest = arrayExpr;
                    }
                }
            }

            return result;
        }
    }
}
