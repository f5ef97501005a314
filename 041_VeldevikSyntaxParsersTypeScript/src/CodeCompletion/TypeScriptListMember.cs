/*
 * Fills one code completion list entry from a V8 parser. The first read of Description fetches the
 * entry's details once and joins its display parts and documentation. Every read then appends the
 * description of the parameter at CurrentParamIndex. Category is worked out once from ImageIndex
 * through a numeric switch, falls back to a shared Uncategorized instance, and is kept through the
 * base setter. GetParamText renders the parameter list in parentheses and bolds the current
 * parameter when formatting is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Common;
using Veldevik.Common.TypeScript.Types;
using Veldevik.Common.TypeScript.Compiler;
using System.Drawing;
using Veldevik.Common.TypeScript;

namespace Veldevik.Syntax.Parsers.TypeScript.CodeCompletion
{
    /// <summary>
    /// Represents a code completion member that is calculated using language services API.
    /// </summary>
    public class TypeScriptListMember : ListMember
    {
        /// <summary>
        /// Shared fallback, returned by Category whenever GetCategoryInfo finds no case for
        /// ImageIndex.
        /// </summary>
        private static readonly CodeCompletionCategory uncategorized
            = new CodeCompletionCategory("Uncategorized", "Uncategorized");

        /// <summary>
        /// Set after the first lookup, even one that found nothing, so the parser is asked at most
        /// once per instance.
        /// </summary>
        private bool descriptionInitialized;
        private string fileName;
        private string completionName;
        private V8Parser parser;
        /// <summary>
        /// May be null, and is passed as is to ToDisplayString for both the display parts and the
        /// documentation.
        /// </summary>
        private Color[] colors;
        /// <summary>
        /// Sent with fileName and completionName to GetCompletionEntryDetails to pick which entry's
        /// details come back.
        /// </summary>
        private Point position;

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeScriptListMember"/> class.
        /// </summary>
        /// <param name="owner"> Acquire a Completion List.</param>
        /// <param name="fileName">Action source file.</param>
        /// <param name="completionName">A name of completion element.</param>
        /// <param name="parser">A parser use for language requests.</param>
        /// <param name="position">Position of document to obtain details info.</param>
        /// <param name="colors">A color table to use. Pass null to use default color table.</param>
        public TypeScriptListMember(
            IListMembers owner, string fileName, string completionName, V8Parser parser, Point position, Color[] colors = null)
            : base(owner)
        {
            this.fileName = fileName;
            this.completionName = completionName;
            this.parser = parser;
            this.position = position;
            this.colors = colors;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeScriptListMember"/> class.
        /// </summary>
        /// <remarks>
        /// Uncalculated mode, call <see cref="ListMember.Calculate" />.
        /// </remarks>
        public TypeScriptListMember()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether this item is selected.
        /// </summary>
        /// <value><c>true</c> if selected; otherwise, <c>false</c>.</value>
        public bool Selected { get; set; }

        /// <summary>
        /// Gets the description of code completion member.
        /// </summary>
        /// <value>The description.</value>
        public override string Description
        {
            get
            {
                // With the parameterless constructor, parser stays null, so RetrieveDescription
                // returns at once and base.Description keeps whatever was assigned.
                if (!descriptionInitialized)
                {
                    RetrieveDescription();
                    descriptionInitialized = true;
                }

                // A null Owner means plain text, so parts are joined with CRLF instead of the
                // break tag.
                bool useFormatting = Owner != null && Owner.UseHtmlFormatting;

                string s = GetCurrentParameterDescription(useFormatting);
                // Example without formatting: base "foo(a)" and parameter text "a value" give
                // "foo(a)\r\na value"; an empty parameter text returns base alone.
                return s == string.Empty ? base.Description :
                    base.Description + (useFormatting ? SyntaxConsts.DefaultBrTag : "\r\n") + s;
            }
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        /// <value>The category.</value>
        public override CodeCompletionCategory Category
        {
            get
            {
                var result = base.Category;

                // Only the first read computes the category; the assignment below makes
                // base.Category non-null, so later reads return it directly.
                if (result == null)
                {
                    // ImageIndex is used as the member kind number that GetCategoryInfo switches
                    // on.
                    result = GetCategoryInfo(ImageIndex);
                    if (result == null)
                        result = uncategorized;
                    this.Category = result;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets a parameters of code completion member as a text.
        /// </summary>
        /// <param name="useFormatting">Pass <c>true</c> to use text formatting.</param>
        public override string GetParamText(bool useFormatting)
        {
            string result = string.Empty;
            if (this.Parameters != null)
            {
                for (int i = 0; i < Parameters.Count; i++)
                {
                    var p = Parameters[i];

                    // Explicit Text wins; otherwise the parts are joined, for example qualifier
                    // "ref", type "int" and name "n" give "ref int n".
                    string s = p.Text != string.Empty ?
                        p.Text :
                        ListMember.JoinWithSpace(
                            p.Qualifier, p.DataType, p.Name);

                    // Only the entry at CurrentParamIndex is bolded; an index outside the list
                    // bolds none.
                    if (useFormatting && i == this.CurrentParamIndex)
                        s = SyntaxConsts.DefaultBoldTag + s + SyntaxConsts.DefaultBoldEndTag;

                    // The comma goes in only once result holds something, so a null or empty
                    // Parameters gives "()".
                    result = result != string.Empty ? result + ", " + s : s;
                }
            }
            return "(" + result + ")";
        }

        /// <summary>
        /// Gets parameter description.
        /// </summary>
        /// <param name="useFormatting">A value indicating whether use formatting symbols.</param>
        /// <returns>Description of parameter.</returns>
        protected virtual string GetCurrentParameterDescription(bool useFormatting)
        {
            string result = string.Empty;
            // A negative index, or one at or past Count, gives an empty string, and Description
            // then shows only the base text.
            if (this.Parameters != null && CurrentParamIndex >= 0)
            {
                if (CurrentParamIndex < Parameters.Count)
                {
                    // With formatting, the parameter's name inside its description is wrapped in
                    // bold italic tags and followed by a colon; without formatting the description
                    // is used unchanged.
                    string s = useFormatting && Parameters[CurrentParamIndex].Description != string.Empty ?
                        Parameters[CurrentParamIndex].Description.Replace(
                            Parameters[CurrentParamIndex].Name,
                            "<b><i>" + Parameters[CurrentParamIndex].Name + ":</i></b>",
                            StringComparison.Ordinal, true)
                        : Parameters[CurrentParamIndex].Description;
                    if (s != string.Empty)
                        result = s;
                }
            }

            return result;
        }

        // Retrieves the description.
        private void RetrieveDescription()
        {
            // With no parser or no name there is nothing to ask for, so Description keeps its
            // prior value.
            if (parser is null || string.IsNullOrEmpty(completionName))
                return;
            CompletionEntryDetails details = parser.GetCompletionEntryDetails(fileName, position, completionName);
            // A null result leaves Description unchanged; the flag in the getter still stops any
            // retry.
            if (details is null)
                return;
            bool useFormatting = Owner != null && Owner.UseHtmlFormatting;
            // The display parts form the first section; documentation is added after a line break
            // only when it renders to a non-empty string.
            string s = details.DisplayParts.ToDisplayString(useFormatting, colors);
            string documentation = details.Documentation.ToDisplayString(useFormatting, colors);
            if (documentation != string.Empty)
            {
                s += (useFormatting ? SyntaxConsts.DefaultBrTag : "\r\n") + documentation;
            }
            // Stored through the base setter, which is where the Description getter reads it back.
            this.Description = s;
        }

        // Gets member category info.
        private CodeCompletionCategory GetCategoryInfo(int memberType)
        {
            // Captures memberType, so each category's key is the number as a string and its index
            // is the number itself; for example 42 gives key "42".
            Func<string, string, CodeCompletionCategory> cFunc =
                delegate (string categoryName, string categoryDisplayName)
                {
                    CodeCompletionCategory result =
                        new CodeCompletionCategory(
                            memberType.ToString(), categoryName, categoryDisplayName, memberType);
                    return result;
                };

            // Several numbers share one category, such as 1 and 3 for classes, or 33 and 66 for
            // locals.
            switch (memberType)
            {
                case 47:
                    return cFunc(TypeScriptConsts.CategoryNamespaces,
                        StringConsts.CategoryNamespaces);

                case 1:
                case 3:
                    return cFunc(TypeScriptConsts.CategoryClasses,
                        StringConsts.CategoryClasses);

                case 6:
                    return cFunc(TypeScriptConsts.CategoryConstants,
                        StringConsts.CategoryConstants);

                case 11:
                    return cFunc(TypeScriptConsts.CategoryDelegates,
                        StringConsts.CategoryDelegates);

                case 16:
                    return cFunc(TypeScriptConsts.CategoryEnums,
                        StringConsts.CategoryEnums);

                case 21:
                case 31:
                    return cFunc(TypeScriptConsts.CategoryFields,
                        StringConsts.CategoryFields);

                case 33:
                case 66:
                    return cFunc(TypeScriptConsts.CategoryLocalVars,
                        StringConsts.CategoryLocals);

                case 26:
                    return cFunc(TypeScriptConsts.CategoryEvents,
                        StringConsts.CategoryEvents);

                case 36:
                    return cFunc(TypeScriptConsts.CategoryInterfaces,
                        StringConsts.CategoryInterfaces);

                case 42:
                    return cFunc(TypeScriptConsts.CategoryMethods,
                        StringConsts.CategoryMethods);

                case 52:
                    return cFunc(TypeScriptConsts.CategoryProperties,
                        StringConsts.CategoryProperties);

                case 57:
                    return cFunc(TypeScriptConsts.CategoryStructs,
                        StringConsts.CategoryStructs);

                case 64:
                    return cFunc(TypeScriptConsts.CategorySnippets,
                        StringConsts.CategoryStructs);

                case 62:
                    return cFunc(TypeScriptConsts.CategoryKeywords,
                        StringConsts.CategoryKeywords);
            }

            // Null here makes Category fall back to the shared uncategorized instance.
            return null;
        }
    }
}
