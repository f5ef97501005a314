/*
 * Writes freshly generated form setup code back into the designer file by applying only the text
 * ranges that differ. The form is serialized to text and compared with the current designer file,
 * and nothing happens if they are identical. Otherwise a language-specific parser parses both
 * versions together with the user code file. A throwaway Roslyn workspace computes the text
 * changes from the old version to the new one. Each change becomes a line and column region of the
 * old text, and all are handed to the data source in one batch. Exceptions from the workspace
 * layer are rethrown with a hint about missing workspace assemblies.
 */
using System;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Simplification;
using System.IO;
using Microsoft.CodeAnalysis.CSharp;
using System.Linq;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.VisualBasic;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace Veldevik.FormDesigner.WinForms.Roslyn
{
    /// <summary>
    /// Class which provides ability to detect source code difference for method InitializeComponent(),
    /// that is generated in FormDesigner to Veldevik.FormDesigner.Serializer library and code inside 
    /// designer code stream. If there is difference, code will be mixed in the way, that it will be 
    /// represented in InitializeComponent()
    /// </summary>
    internal static class SourceDifferencesUtility
    {
        /// <summary>
        /// Replaces content of designer code with generated code snippet from form designer, mixing it 
        /// with possible user comments, removal of redundant statements and updates of nodes order. 
        /// </summary>
        /// <param name="source">Form designer data source</param>
        /// <param name="designerLoader">Designer loader</param>
        /// <param name="designer">Designer</param>
        public static void SaveDifferencesInCode(
            IFormDesignerDataSource source, 
            IFormDesignerLoader designerLoader, 
            IFormDesignerControl designer)
        {
            string originalCode;
            StringBuilder newCodeBuilder;
            string newCode;
            string originalUserCode;
            Language language;
            RoslynParser parser;
            string projectLanguage;

            // Read content in designer code stream
            using (Stream stream = source.OpenDesignerStream(StreamAccessMode.Read))
                originalCode = (new StreamReader(stream)).ReadToEnd();
            newCodeBuilder = new StringBuilder();

            // Generate new code from form designer
            designerLoader.Save(newCodeBuilder);
            newCode = newCodeBuilder.ToString();

            // If content in designer code stream is the same, no further work needed
            if (originalCode == newCode)
                return;

            // Read content in user code stream
            using (Stream stream = source.OpenUserCodeStreamForReading())
                originalUserCode = (new StreamReader(stream)).ReadToEnd();

            // Provide syntax tree difference between newly generated code of form designer and existing code in
            // designer code file           
            language = FormFilesUtility.DetectLanguageFromFileName(source.DesignerFileName);
            // The language comes from the designer file name; projectLanguage must be one of
            // Roslyn's language names, "C#" or "Visual Basic", or AddProject fails.
            switch (language.Name)
            {
                case "CSharp":
                    parser = new CSharpParser(designer.ReferencedAssemblies, source.AssemblyResources, source.DesignedComponentAssembly);
                    projectLanguage = "C#";
                    break;
                case "VisualBasic":
                    // The Visual Basic parser also gets the project's imported namespaces, which
                    // VB code uses without Imports lines.
                    parser = new VisualBasicParser(designer.ReferencedAssemblies, designer.ImportedNamespaces, source.AssemblyResources, source.DesignedComponentAssembly);
                    projectLanguage = "Visual Basic";
                    break;
                default:
                    // Any other language fails before parsing, outside the try, so the exception
                    // doesn't pass through HandleException.
                    throw new Exception(String.Format("Unkwnown language: {0}", language.Name));
            }

            SyntaxTree originalDesignerCodeSyntaxTree;
            SyntaxTree newDesignerCodeSyntaxTree;
            // Old and new designer text are parsed with the same user code and file names, so the
            // two trees differ only in the designer code.
            originalDesignerCodeSyntaxTree = parser.GetSyntaxTree(originalUserCode, originalCode, source.UserCodeFileName, source.DesignerFileName, out _, false);
            newDesignerCodeSyntaxTree = parser.GetSyntaxTree(originalUserCode, newCode, source.UserCodeFileName, source.DesignerFileName, out _, false);
            try
            {
                // The workspace and project exist only to hold a document for the diff; their
                // names don't matter, and the workspace is disposed afterwards.
                using (var workspace = new AdhocWorkspace())
                {
                    ProjectId projectId;
                    var project = workspace.AddProject("dummyProject", projectLanguage);
                    projectId = project.Id;

                    Document sourceDocument = workspace.AddDocument(projectId, "dummyDocument", originalDesignerCodeSyntaxTree.GetText());
                    // Swapping in the new root gives a second version of the same document, from
                    // which the changes relative to the original are taken; .Result blocks until
                    // they are computed.
                    Document changedDocument = sourceDocument.WithSyntaxRoot(newDesignerCodeSyntaxTree.GetRoot());

                    // Get the text changes in the source document that will produce the changed document
                    var textChanges = changedDocument.GetTextChangesAsync(sourceDocument).Result;

                    // Replace text in designer code stream if there are text changes
                    if (textChanges.Any())
                    {
                        var operations = new List<FormDesignerTextSourceOperations.TextReplacementOperation>();

                        foreach (var textChange in textChanges)
                        {
                            // Change spans refer to the original text, so they are mapped to lines
                            // and columns through the original tree.
                            var lineSpan = originalDesignerCodeSyntaxTree.GetLineSpan(textChange.Span);

                            operations.Add(new FormDesignerTextSourceOperations.TextReplacementOperation
                            {
                                OldTextRegion = new Rectangle(lineSpan.StartLinePosition.Character, 
                                lineSpan.StartLinePosition.Line, 
                                lineSpan.EndLinePosition.Character - lineSpan.StartLinePosition.Character, 
                                lineSpan.EndLinePosition.Line - lineSpan.StartLinePosition.Line),
                                NewText = textChange.NewText
                            });
                        }

                        // All regions refer to the unmodified original text; the data sources apply them
                        // one after another, so they are handed over from the last one upward.
                        source.ReplaceTextInDesignerCode(operations.OrderByDescending(x => x.OldTextRegion.Y)
                            .ThenByDescending(x => x.OldTextRegion.X).ToArray());
                    }
                }
            }
            catch(Exception ex)
            {
                // HandleException always throws, so every failure reaches the caller.
                HandleException(ex);
            }
        }

        private static void HandleException(Exception exception)
        {
            // Missing language services surface as exceptions whose source is the Workspaces
            // assembly; only those get the hint, and all others are rethrown as they are.
            if(exception.Source == "Microsoft.CodeAnalysis.Workspaces")
            {
                string message = exception.Message;
                message += "\r\nPlease consider adding reference Microsoft.CodeAnalysis.CSharp.Workspaces.dll or Microsoft.CodeAnalysis.VisualBasic.Workspaces.dll to your project";
                throw new Exception(message);
            }
            else
                throw exception;
        }
    }
}
