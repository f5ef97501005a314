/*
 * Resolves a position in a TypeScript script file to the enclosing function and its parameters. A
 * lazily created TypeScriptProject parses each file, and the syntax tree is cached per file name.
 * Reset clears that cache and the parser's documents together. GetMethodName turns a line and
 * column into a character offset, asks the tree for a node of the listed function kinds there, and
 * reads parameter text from that node's first syntax list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.Types;
using Veldevik.Scripter;
using Veldevik.Scripter.TypeScript;

namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    internal class ScopeResolutionService : IScopeResolutionService
    {
        private IScriptDebugger debugger;
        private ITypeScriptProject? project;
        /// <summary>
        /// Keyed by file name; a cached tree is reused even if the script text changes, until
        /// Reset.
        /// </summary>
        private IDictionary<string, Node> syntaxTrees;

        /// <summary>
        /// Only these node kinds count as an enclosing function.
        /// </summary>
        private static readonly SyntaxKind[] FunctionKinds =
        {
            SyntaxKind.FunctionDeclaration, SyntaxKind.FunctionExpression, SyntaxKind.ArrowFunction,
            SyntaxKind.MethodDeclaration, SyntaxKind.Constructor, SyntaxKind.GetAccessor, SyntaxKind.SetAccessor
        };

        public ScopeResolutionService(IScriptDebugger debugger)
        {
            this.debugger = debugger;
            this.syntaxTrees = new Dictionary<string, Node>();
        }

        internal ITypeScriptProject Project
        {
            get
            {
                // Built on first use; Reset leaves the parser alone when the project was never
                // created.
                if (this.project == null)
                {
                    this.project = new TypeScriptProject();
                }

                return this.project;
            }
        }

        public void Reset()
        {
            this.syntaxTrees.Clear();
            this.project?.Parser.RemoveAllDocuments();
        }

        /// <summary>
        /// Gives the name of the innermost function, method, constructor or accessor around the
        /// position (X column, Y zero-based line) and adds its parameters to the list; null outside
        /// any function. The file is parsed once (its text from the script run's loader, else the disk)
        /// until Reset.
        /// </summary>
        public string GetMethodName(string fileName, Point position, IList<string> parameters, bool includeParamNames = true, bool includeParamTypes = true)
        {
            // The text is read on every call, even when a cached tree exists, because the
            // line-to-offset walk below needs it.
            string text = this.debugger?.ScriptRun?.LoadScript(fileName) ?? File.ReadAllText(fileName);
            if (!this.syntaxTrees.TryGetValue(fileName, out Node root))
            {
                this.Project.ReplaceCodeFile(fileName, text);
                root = this.Project.Parser.GetSyntaxTree(fileName);
                this.syntaxTrees[fileName] = root;
            }

            // Skips Y newlines. Example: for the text "a\nbc\n" and position (1, 1), the first
            // newline moves the offset to 2, and 2 + 1 = 3 points at 'c'.
            int offset = 0;
            for (int line = 0; line < position.Y && offset >= 0; line++)
            {
                offset = text.IndexOf('\n', offset);
                offset = offset < 0 ? -1 : offset + 1;
            }

            // A line past the last line break yields null, the same as a position outside any
            // function.
            if (offset < 0)
                return null;

            // A column past the end is clamped to the text length.
            var function = root.FindNode(Math.Min(offset + position.X, text.Length), FunctionKinds);
            if (function == null)
                return null;

            ProcessMethodParams(function, parameters, includeParamNames, includeParamTypes);
            // Constructors are reported as "constructor"; other kinds give their name's escaped
            // text, or null when the node has no name.
            return function.Kind == SyntaxKind.Constructor ? "constructor" : function.Name?.EscapedText;
        }

        public virtual string GetRelativeFilePath(string fileName)
        {
            // Paths are made relative to the current run's script source, if there is one.
            return ScriptFilePathService.GetRelativeFilePath(this.debugger?.ScriptRun?.ScriptSource, fileName)!;
        }

        public string[] GetDirectlyAvailableTypePrefixes(string fileName, Point position)
        {
            throw new NotSupportedException();
        }

        public string GetEnclosingTypeName(string fileName, Point position)
        {
            throw new NotSupportedException();
        }

        public string[] GetUsingStaticTypeNames(string fileName)
        {
            throw new NotImplementedException();
        }

        private void ProcessMethodParams(Node node, IList<string> parameters, bool includeParamNames, bool includeParamTypes)
        {
            // Parameters come from the first SyntaxList child only; the loop stops after it.
            foreach (var child in node.Children)
            {
                if (child.Kind == SyntaxKind.SyntaxList)
                {
                    foreach (var parameterNode in child.Children)
                    {
                        if (parameterNode.Kind == SyntaxKind.Parameter)
                        {
                            string name = parameterNode.Name?.EscapedText!;
                            string type = "any";
                            bool readType = false;
                            // The type is the text of the last child after the colon, and it stays
                            // "any" without an annotation. Example: "x: number" gives "x: number",
                            // and "y" gives "y: any".
                            foreach (var part in parameterNode.Children)
                            {
                                if (part.Kind == SyntaxKind.ColonToken)
                                    readType = true;
                                else if (readType)
                                    type = part.Text!;
                            }

                            // With both include flags false, nothing is added for the parameter.
                            if (includeParamNames && includeParamTypes)
                            {
                                parameters.Add($"{name}: {type}");
                            }
                            else
                            if (includeParamNames)
                            {
                                parameters.Add(name);
                            }
                            else
                            if (includeParamTypes)
                            {
                                parameters.Add(type);
                            }
                        }
                    }

                    break;
                }
            }
        }
    }
}
