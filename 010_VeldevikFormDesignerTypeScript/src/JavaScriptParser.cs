/*
 * Reads JavaScript designer code into CodeDOM on top of TypeScriptParser, undoing what
 * JavaScriptCodeGenerator writes. After the base parser builds each expression, calls of the form
 * host.cast(T, x) and host.toArray(T, ...) are rewritten into a cast and a typed array creation.
 * Untyped locals created with new TypeScriptResourceManager get the ComponentResourceManager type,
 * and class members the base does not accept as properties become untyped fields. Field ownership
 * is decided by matching the symbol's declaring class name to the class being built.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.Linq;
using Veldevik.Common.TypeScript.Types;
using Veldevik.FormDesigner.WinForms;

namespace Veldevik.FormDesigner.TypeScript
{
    class JavaScriptParser : TypeScriptParser
    {
        public JavaScriptParser(DesignerReferencedAssemblies referencedAssemblies,
            IEnumerable<DesignerAssemblyResources> assemblyResources,
            Common.TypeScript.ITypeScriptProject project) :
            base(referencedAssemblies, assemblyResources, project)
        {

        }

        /// <summary>
        /// Only the caller's variable is changed: when BaseType is exactly
        /// TypeScriptResourceManager, refType is pointed at a new ComponentResourceManager
        /// reference and true is returned.
        /// </summary>
        protected bool FixResourceManagerType(ref CodeTypeReference refType)
        {
            bool isResourceManager = refType.BaseType == "TypeScriptResourceManager";
            if (isResourceManager)
                refType = new CodeTypeReference("System.ComponentModel.ComponentResourceManager");
            return isResourceManager;
        }

        protected override bool IsFieldOfCurrentClass(Symbol symbol)
        {
            CodeTypeDeclaration currentClass = this.CurrentObject as CodeTypeDeclaration;
            // The class name comes from the parent node of the symbol's first declaration; with no
            // declarations, an unnamed parent or a non-string name it is null, and the symbol is
            // not counted as a field of the current class.
            string classNameViaSymbols = symbol.Declarations.FirstOrDefault()?.Parent?.Name?.EscapedText as string;
            return currentClass != null && !string.IsNullOrEmpty(classNameViaSymbols) && currentClass.Name == classNameViaSymbols;
        }
        protected bool IsVoidType(CodeTypeReference refType)
        {
            return refType == null || refType.BaseType == "System.Void" || refType.BaseType == "void";
        }

        protected override bool ProcessStatement(Node node, out CodeStatement statement)
        {
            bool res = base.ProcessStatement(node, out statement);
            if (res)
            {
                var varDeclStatement = statement as CodeVariableDeclarationStatement;
                // Only declarations the base left void or untyped are retyped, e.g. var resources
                // = new TypeScriptResourceManager(...) becomes a ComponentResourceManager local;
                // the creation expression keeps its original type because FixResourceManagerType
                // replaces a copy of the reference.
                if (varDeclStatement != null && IsVoidType(varDeclStatement.Type))
                {
                    var objCreateExpr = varDeclStatement.InitExpression as CodeObjectCreateExpression;
                    if (objCreateExpr != null)
                    {
                        var refType = objCreateExpr.CreateType;
                        if (FixResourceManagerType(ref refType))
                            varDeclStatement.Type = refType;
                    }
                }
            }
            return res;
        }

        protected override bool ProcessPropertyDeclaration(Node node)
        {
            if (base.ProcessPropertyDeclaration(node))
                return true;
            // This is field declaration
            if (node != null)
            {
                string name = node.GetName();
                if (!string.IsNullOrEmpty(name))
                {
                    // The field gets a name and attributes but no Type, because the JavaScript
                    // declaration carries none.
                    CodeMemberField field = new CodeMemberField();
                    field.Name = name;
                    field.Attributes = ConvertMemberAttributes(node);
                    CodeTypeDeclaration currentClass = this.CurrentObject as CodeTypeDeclaration;
                    if (currentClass != null)
                        currentClass.Members.Add(field);
                    // Returns true even when no class is being built, so the node counts as
                    // handled although nothing was added.
                    return true;
                }
            }
            // Null or nameless nodes are left unhandled.
            return false;
        }
        protected CodeCastExpression TryDetectHostCast(CodeMethodInvokeExpression invocationExpression)
        {
            if (invocationExpression == null)
                return null;
            // Each check below returns null to leave the call unchanged: the method must be cast,
            // it must be called on a variable or field named host, and its first argument must be
            // a type.
            if (invocationExpression.Method.MethodName != "cast")
                return null;
            CodeVariableReferenceExpression targetVariable = invocationExpression.Method.TargetObject as CodeVariableReferenceExpression;
            CodeFieldReferenceExpression targetField = invocationExpression.Method.TargetObject as CodeFieldReferenceExpression;
            string targetObjName = null;
            if (targetVariable != null)
                targetObjName = targetVariable.VariableName;
            else if (targetField != null)
                targetObjName = targetField.FieldName;
            if (targetObjName != "host")
                return null;

            // Check first parameter: it must be type reference
            // First case - referenced base type
            // Second case - qualified type name parsed as property reference
            CodeTypeReference refType = (invocationExpression.Parameters[0] as CodeTypeReferenceExpression)?.Type;
            if (refType == null)
            {
                // Second case
                CodePropertyReferenceExpression propRef = invocationExpression.Parameters[0] as CodePropertyReferenceExpression;
                if (propRef != null)
                {
                    CodeTypeReferenceExpression targetRef = propRef.TargetObject as CodeTypeReferenceExpression;
                    if (targetRef != null)
                        refType = new CodeTypeReference(targetRef.Type.BaseType + "." + propRef.PropertyName);
                }
            }

            if (refType == null)
                return null;
            // The second argument becomes the cast operand, so host.cast(T, x) maps to a cast of x
            // to T; any arguments after the second are dropped.
            return new CodeCastExpression()
            {
                Expression = invocationExpression.Parameters[1],
                TargetType = refType
            };
        }

        /// <summary>
        /// Turns host.toArray(T, [...]) or host.toArray(T, new Array(n)) back into an array
        /// creation with element type T, the reverse of GenerateArrayCreateExpression. Returns null
        /// when the second argument is neither, so the call is kept as written.
        /// </summary>
        protected CodeArrayCreateExpression TryDetectHostArray(CodeMethodInvokeExpression invocationExpression)
        {
            if (invocationExpression == null)
                return null;

            if (invocationExpression.Method.MethodName != "toArray")
                return null;

            CodeExpression targetObj = invocationExpression.Method.TargetObject;

            CodeVariableReferenceExpression targetVariable = targetObj as CodeVariableReferenceExpression;
            CodeFieldReferenceExpression targetField = targetObj as CodeFieldReferenceExpression;
            // Same host rule as TryDetectHostCast: the call must target a bare variable or a field
            // named host.
            string targetObjName = null;
            if (targetVariable != null)
                targetObjName = targetVariable.VariableName;
            else if (targetField != null)
                targetObjName = targetField.FieldName;
            if (targetObjName != "host")
                return null;

            // Check first parameter: it must be type reference
            CodeTypeReference refType = (invocationExpression.Parameters[0] as CodeTypeReferenceExpression)?.Type;
            if (refType == null)
            {
                CodePropertyReferenceExpression propRef = invocationExpression.Parameters[0] as CodePropertyReferenceExpression;
                CodeTypeReferenceExpression targetRef = propRef?.TargetObject as CodeTypeReferenceExpression;
                if (targetRef != null)
                    refType = new CodeTypeReference(targetRef.Type.BaseType + "." + propRef.PropertyName);
            }
            if (refType == null)
                return null;
            CodeArrayCreateExpression arrayCreateExpression = invocationExpression.Parameters[1] as CodeArrayCreateExpression;
            // "new Array(n)", written for an array given only by its size, gives an array of that
            // size.
            CodeObjectCreateExpression sizedArray = invocationExpression.Parameters[1] as CodeObjectCreateExpression;
            // Only a one-argument Array construction is accepted; new Array(3) becomes an array
            // with SizeExpression 3 and no initializers, while zero or several arguments give
            // null.
            if (arrayCreateExpression == null && sizedArray != null && sizedArray.CreateType.BaseType == "Array" &&
                sizedArray.Parameters.Count == 1)
                arrayCreateExpression = new CodeArrayCreateExpression { SizeExpression = sizedArray.Parameters[0] };
            if (arrayCreateExpression != null)
                arrayCreateExpression.CreateType = refType;

            return arrayCreateExpression;
        }

        protected override bool ProcessExpression(out CodeExpression dest, Node expr)
        {
            bool res = base.ProcessExpression(out dest, expr);
            if (!res)
                return res;
            // Only call expressions are inspected. A cast match wins, array detection runs only
            // when the call is not a host.cast, and when neither matches the base's method
            // invocation stands.
            if (res && expr.Kind == SyntaxKind.CallExpression)
            {
                CodeMethodInvokeExpression invocationExpression = dest as CodeMethodInvokeExpression;
                CodeCastExpression cast = TryDetectHostCast(invocationExpression);
                if (cast != null)
                    dest = cast;
                else
                {
                    CodeArrayCreateExpression arrayCreate = TryDetectHostArray(invocationExpression);
                    if (arrayCreate != null)
                    {
                        dest = arrayCreate;
                    }
                }
            }
            // res is still the base result, so a rewrite never turns success into failure.
            return res;
        }
    }
}
