using System;
using System.Collections.Generic;
using System.Drawing;
using Veldevik.Common.TypeScript;
using Veldevik.Common.TypeScript.Types;
using Veldevik.Scripter;
using Veldevik.Scripter.TypeScript;

namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    /// <summary>
    /// Serves path and parameter-list lookups for script files. The type-prefix, enclosing-type and
    /// using-static queries are not available here.
    /// </summary>
    internal class ScopeResolutionService : IScopeResolutionService
    {
        private IScriptDebugger debugger;
        private ITypeScriptProject? project;
        /// <summary>
        /// Parsed syntax trees keyed by file name. Reset empties them.
        /// </summary>
        private IDictionary<string, Node> syntaxTrees;

        public ScopeResolutionService(IScriptDebugger debugger)
        {
            this.debugger = debugger;
            this.syntaxTrees = new Dictionary<string, Node>();
        }

        /// <summary>
        /// The project is created on first access and then reused until the service is discarded.
        /// </summary>
        internal ITypeScriptProject Project
        {
            get
            {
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
            // The parser is cleared only if the project was ever created, so Reset never forces
            // its creation.
            this.project?.Parser.RemoveAllDocuments();
        }

        public virtual string GetRelativeFilePath(string fileName)
        {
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

        /// <summary>
        /// Appends one entry per parameter, in source order, and reads only the first SyntaxList
        /// child. A parameter without a type annotation is reported as "any". For example, "(a:
        /// number, b)" with both flags set gives "a: number" and "b: any". With neither flag set,
        /// nothing is added.
        /// </summary>
        private void ProcessMethodParams(Node node, IList<string> parameters, bool includeParamNames, bool includeParamTypes)
        {
            foreach (var child in node.Children)
            {
                if (child.Kind == SyntaxKind.SyntaxList)
                {
                    foreach (var list in child.Children)
                    {
                        if (list.Kind == SyntaxKind.Parameter)
                        {
                            string name = list.Name?.EscapedText!;
                            string type = "any";
                            bool readType = false;
                            foreach (var param in list.Children)
                            {
                                if (param.Kind == SyntaxKind.ColonToken)
                                    readType = true;
                                else if (readType)
                                    type = param.Text!;
                            }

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
