/*
 * Supplies a Python code-completion list entry that picks its display category from its integer
 * member type and builds the signature and description text for member lists and parameter tips.
 * The category getter maps MemberType through a switch onto the completion table. When no mapping
 * exists it falls back to one shared uncategorized category, and it stores the result on the base.
 * The description and signature both read CurrentParamIndex: the active argument is bolded in the
 * signature, and its own description is appended below the member's description. HTML tags are
 * produced only when the owning list asks for formatting.
 */
using System;
using System.Linq;
using Veldevik.Common;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax.Parsers.Python.CodeCompletion;
using Veldevik.Syntax.Parsers.Python.SemanticModel;

namespace Veldevik.Syntax.Parsers.Python.CodeCompletion
{
    /// <summary>
    /// Represents a member that can be a member of the listbox.
    /// </summary>
    public class PythonListMember : ListMember
    {
        /// <summary>
        /// Categories of global members for uncategorized members.
        /// </summary>
        static CodeCompletionCategory uncategorized = new CodeCompletionCategory("Uncategorized", "Uncategorized", null);

        /// <summary>
        /// Initializes a new instance of the <see cref="PythonListMember"/> class.
        /// </summary>
        public PythonListMember()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PythonListMember"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public PythonListMember(IListMembers owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets a value indicating to which category this member belongs.
        /// </summary>
        /// <value>The category.</value>
        public override CodeCompletionCategory Category
        {
            get
            {
                // Reuses any category the base already holds; a newly computed one is written back
                // below so a later read can find it here.
                var result = base.Category;
                if (result == null)
                {
                    result = GetCategoryInfo(MemberType);
                    // Member types outside the five handled kinds fall back to the shared
                    // uncategorized category. This includes the -1 the repository assigns to
                    // unmapped symbol kinds.
                    if (result == null)
                        result = uncategorized;
                    base.Category = result;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public override string Description
        {
            get
            {
            // Without an owner, or when the owner does not ask for HTML, plain text with CRLF line
            // breaks is built.
            var useFormatting = Owner != null && Owner.UseHtmlFormatting;
            var currentParameter = GetCurrentParameterDescription(useFormatting);

            // Appends the current argument's description on its own line after the member's
            // description. When no argument is selected, or it has no description, the base
            // description is returned unchanged.
            return currentParameter == string.Empty
                ? base.Description
                : base.Description + (useFormatting ?
                    SyntaxConsts.DefaultBrTag : "\r\n") + currentParameter;
            }
        }

        /// <summary>
        /// Gets the param text.
        /// </summary>
        /// <param name="useFormatting">The use formatting.</param>
        /// <returns>System.String.</returns>
        public override string GetParamText(bool useFormatting)
        {
            // Builds '(a, b, c)' from the parameters. Each parameter's prepared Text is preferred
            // over its bare Name.
            var signature = string.Empty;
            if (Parameters != null)
            {
                for (var i = 0; i < Parameters.Count; i++)
                {
                    var parameter = Parameters[i];
                    // An empty Text falls back to the bare parameter name.
                    var arg = parameter.Text != string.Empty ? parameter.Text : parameter.Name;
                    // The argument at CurrentParamIndex is wrapped in bold tags only in formatted
                    // mode; plain text has no marker for it.
                    if (useFormatting && i == CurrentParamIndex)
                        arg = SyntaxConsts.DefaultBoldTag + arg + SyntaxConsts.DefaultBoldEndTag;
                    // The first argument is taken as is and later ones get a ', ' separator, so no
                    // leading or trailing comma appears.
                    signature = signature != string.Empty ? signature + ", " + arg :
                        arg;
                }
            }

            // With no parameters the result is '()'. A non-empty DataType adds ' -> type'. For
            // example, parameters x and y with DataType int, current index 0 and formatting on
            // give '(x, y) -> int' with x inside bold tags.
            return "(" + signature + ")" + (!string.IsNullOrEmpty(DataType) ? " -> " +
                DataType : string.Empty);
        }

        /// <summary>
        /// Gets the current description parameter.
        /// </summary>
        /// <param name="useFormatting">The used formatting.</param>
        /// <returns>Description for the current parameter.</returns>
        protected virtual string GetCurrentParameterDescription(bool useFormatting)
        {
            var result = string.Empty;
            // The bounds check makes a negative index, or one past the last parameter, return the
            // empty string.
            if (Parameters != null && CurrentParamIndex >= 0 &&
                CurrentParamIndex < Parameters.Count)
            {
                // In formatted mode every occurrence of the parameter's name inside its
                // description is wrapped in bold-italic tags. Replace matches plain substrings, so
                // the name is marked wherever those characters occur. An empty description skips
                // the replace.
                var description = useFormatting && Parameters[CurrentParamIndex].Description !=
                    string.Empty ?
                    Parameters[CurrentParamIndex].Description.Replace(Parameters[CurrentParamIndex].Name,
                    "<b><i>" + Parameters[CurrentParamIndex].Name + "</i></b>") :
                    Parameters[CurrentParamIndex].Description;
                if (description != string.Empty)
                    return description;
            }

            // Reached only when nothing usable was found; the empty string tells Description not
            // to add a second line.
            return result;
        }

        /// <summary>
        /// Turns a completion-table index into a new category whose key is the index written as
        /// decimal text.
        /// </summary>
        private CodeCompletionCategory GetCategoryInfo(int memberType)
        {
            // Each call builds a fresh category from the index as a string, the internal name, the
            // display name and the index itself.
            Func<string, string, CodeCompletionCategory> createCategory = (categoryName, categoryDisplayName) =>
            {
                var result = new CodeCompletionCategory(memberType.ToString(), categoryName,
                    categoryDisplayName, memberType);
                return result;
            };

            switch (memberType)
            {
                case (int)PythonCompletionTable.Namespaces:
                    return createCategory(SyntaxParserConsts.CategoryNamespaces,
                        StringConsts.CategoryNamespaces);

                case (int)PythonCompletionTable.Classes:
                    return createCategory(SyntaxParserConsts.CategoryClasses,
                        StringConsts.CategoryClasses);

                case (int)PythonCompletionTable.Methods:
                    return createCategory(SyntaxParserConsts.CategoryMethods,
                        StringConsts.CategoryMethods);

                case (int)PythonCompletionTable.Fields:
                    return createCategory(SyntaxParserConsts.CategoryFields,
                        StringConsts.CategoryFields);

                case (int)PythonCompletionTable.Locals:
                    return createCategory(SyntaxParserConsts.CategoryLocals,
                        StringConsts.CategoryLocals);
            }

            // Any other index, including -1, yields null so Category can substitute the
            // uncategorized entry.
            return null;
        }
    }
}
