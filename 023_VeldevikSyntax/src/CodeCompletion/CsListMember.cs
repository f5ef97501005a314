using System;
using System.Linq;

using Veldevik.Common;
using Veldevik.Syntax;
using Veldevik.Syntax.Parsers.Advanced;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Provides member of C# code completion list.
    /// </summary>
    public class CsListMember : ListMember
    {
        /// <summary>
        /// Shared fallback for every member whose type has no category, so all uncategorized
        /// entries compare as one group instead of one instance each.
        /// </summary>
        private static CodeCompletionCategory uncategorized =
            new CodeCompletionCategory("Uncategorized",
                "Uncategorized", null);

        /// <summary>
        /// The parameterless constructor keeps full descriptions; list members pass true and
        /// parameter info passes false.
        /// </summary>
        private bool fullDescription = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="CsListMember"/>
        /// class.
        /// </summary>
        public CsListMember()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CsListMember"/>
        /// class with the given owner.
        /// </summary>
        /// <param name="owner">Specify the parent that owns the given list of
        /// the items.</param>
        /// <param name="fullDescription"><c>true</c> if generate full
        /// description otherwise <c>false</c></param>
        public CsListMember(IListMembers owner, bool fullDescription)
            : base(owner) => this.fullDescription = fullDescription;

        /// <summary>
        /// Gets member's description.
        /// </summary>
        public override string Description
        {
            get
            {
                // Members flagged NoDescription show only the stored description, without
                // qualifier, type or parameter text.
                if ((Attributes & CodeCompletionMemberAttributes.NoDescription) == 0)
                {
                    string generated = GetDescription(Owner != null &&
                        Owner.UseHtmlFormatting);
                    if (fullDescription)
                    {
                        // In full mode the generated signature comes first and the stored text
                        // follows on a new line; with HTML formatting each CRLF in the stored text
                        // becomes a break tag so multi-line text still renders as separate lines.
                        return base.Description == string.Empty ? generated :
                        generated + (Owner != null && Owner.UseHtmlFormatting ?
                            SyntaxConsts.DefaultBrTag +
                            base.Description.Replace("\r\n",
                                SyntaxConsts.DefaultBrTag) :
                                "\r\n" + base.Description);
                    }
                    else
                    {
                        // In short mode the stored text leads and the generated part, usually the
                        // current parameter's description, follows after a break tag even when
                        // HTML formatting is off.
                        return generated == string.Empty ? base.Description :
                            base.Description +
                            SyntaxConsts.DefaultBrTag +
                            generated;
                    }
                }
                else
                {
                    return base.Description;
                }
            }
        }

        /// <summary>
        /// The category that this member belongs to.
        /// </summary>
        public override CodeCompletionCategory Category
        {
            get
            {
                // The category is worked out once and written back to the base, so later reads
                // skip the lookup.
                var result = base.Category;
                if (result == null)
                {
                    result = GetCategoryInfo(MemberType);
                    if (result == null)
                    {
                        // A member type with no mapping still gets a category, so this getter
                        // never returns null.
                        result = CsListMember.uncategorized;
                    }

                    base.Category = result;
                }

                return result;
            }
        }

        /// <summary>
        /// Check if a variable is buildin C# type (object, string, int, etc).
        /// </summary>
        /// <param name="dataType">Data type to be verified.</param>
        /// <returns><c>true</c> if type is buildin, <c>false</c> otherwise.
        /// </returns>
        public static bool IsBuiltInType(string dataType)
        {
            // Only the part before the first '[' is checked, so "int[]" and "int[,]" count as
            // built in while "List<int>" does not.
            var val = dataType.Split('[')[0];
            switch (val)
            {
                case "void":
                case "char":
                case "byte":
                case "bool":
                case "long":
                case "uint":
                case "sint":
                case "short":
                case "float":
                case "ubyte":
                case "sbyte":
                case "ulong":
                case "slong":
                case "int":
                case "double":
                case "single":
                case "object":
                case "string":
                case "ushort":
                case "sshort":
                case "unsigned":
                case "decimal":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets template that may be used to insert a member to the syntax
        /// editor by double clicking the item or by autoformatting it.
        /// </summary>
        /// <param name="compact">Specify <c>true</c> if prepare the text for
        /// autoformatting, <c>false</c> otherwise.</param>
        /// <returns>Returns text to be inserted to the syntax editor.
        /// </returns>
        public override string GetTemplate(bool compact)
        {
            var result = string.Empty;
            var qualifier = Qualifier;
            // The full template is an override declaration; the compact form keeps the qualifier
            // as it is and only lays out the signature for formatting.
            if (!compact)
            {
                // Removing as we will never need this in the template of the property, event, or method implementation:
                var removals = new[] { CsLexerToken.Virtual.ToString().ToLower(),
                    CsLexerToken.Abstract.ToString().ToLower() };
                // Removing these leaves an empty string when the qualifier was only "virtual" or
                // "abstract", and JoinWithSpace then starts from nothing.
                result = RemoveStrings(qualifier, removals).Trim();

                // C# has no concepts of initialize / terminate on class level so user will assume 'override' his local property / event / method if possible.
                var token = CsLexerToken.Override.ToString().ToLower();
                // I.e. selected qualifier is one of: public, protected, or protected internal:
                if (result.IndexOf(token) < 0) result = JoinWithSpace(result, token);
            }

            // Parameters (if any):
            var paramText = GetParamText(false, false);
            // For example, qualifier "public override", type "int" and name "Foo" with one
            // parameter give "public override int Foo(int x)".
            var text = JoinWithSpace(result, DataType, Name) + paramText;

            switch (MemberType)
            {
                case CodeCompletionMemberType.Method:
                case CodeCompletionMemberType.ExtensionMethod:
                    if (!compact)
                    {
                        // Body of the sub or function - user will able to fill in this and the cursor is inside the body right away.
                        text += "\r\n{";
                        var baseToken = CsLexerToken.Base.ToString().ToLower();
                        // The caret marker goes before the base call, so the cursor lands at the
                        // start of the body line.
                        text += "\r\n\t" + SyntaxConsts.DefaultCaretSymbol;
                        // The base call passes the parameters by name only (compact mode), for
                        // example "base.Foo(x);".
                        text += baseToken + "." + Name + GetParamText(false, true) + ";";
                        text += "\r\n}";
                    }
                    break;
                case CodeCompletionMemberType.Property:
                    // Compact property text stays on one line, for example "int P{ get; set;}".
                    text += compact ? "{" : "\r\n{";
                    if ((Attributes & CodeCompletionMemberAttributes.Getter) != 0)
                    {
                        // Getter exists.
                        if (!compact)
                        {
                            var baseToken = CsLexerToken.Base.ToString().ToLower();
                            text += "\r\n\t" + CsLexerToken.Get.ToString().ToLower();
                            text += "\r\n\t{";
                            text += "\r\n\t" + SyntaxConsts.DefaultCaretSymbol;
                            var returnToken = CsLexerToken.Return.ToString().ToLower();
                            // An indexer property adds its parameters in square brackets, giving
                            // "return base.Item[i];"; a plain property gets none because empty
                            // parameter text has no brackets.
                            text += returnToken + " " + baseToken + "." + Name + GetParamText(false, true) + ";";
                            text += "\r\n\t}";
                        }
                        else
                        {
                            text += " " + CsLexerToken.Get.ToString().ToLower() + ";";
                        }
                    }
                    if ((Attributes & CodeCompletionMemberAttributes.Setter) != 0)
                    {
                        // Setter exists.
                        if (!compact)
                        {
                            var baseToken = CsLexerToken.Base.ToString().ToLower();
                            text += "\r\n\t" + CsLexerToken.Set.ToString().ToLower();
                            text += "\r\n\t{";
                            // The setter assigns the C# "value" keyword to the base member, for
                            // example "base.P=value;".
                            text += "\r\n\t" + baseToken + "." + Name + GetParamText(false, true) + "=" +
                                CsLexerToken.Value.ToString().ToLower() +
                                ";";
                            text += "\r\n\t}";
                        }
                        else
                        {
                            text += " " + CsLexerToken.Set.ToString().ToLower() + ";";
                        }
                    }
                    text += compact ? "}" : "\r\n}";
                    break;
            }

            return text;
        }

        /// <summary>
        /// Gets parameter text of this member for the highlightning in the
        /// code completion.
        /// </summary>
        /// <param name="useFormatting"><c>true</c> if formatting should be
        /// used, <c>false</c> otherwise.</param>
        /// <returns>Returns parameter text of the member.</returns>
        public override string GetParamText(bool useFormatting)
        {
            var result = base.GetParamText(useFormatting);
            // Generated text is used only when the base has none; formatting is applied only if
            // the owner is missing or uses HTML.
            return (string.IsNullOrEmpty(result)) ?
                GetParamText(useFormatting && (Owner == null ||
                Owner.UseHtmlFormatting), false) : result;
        }

        /// <summary>
        /// Gets the parameter text (brackets and parameter list). This function
        /// is virtual and may be overridden to get customized list of the
        /// parameters.
        /// </summary>
        /// <param name="useFormatting">Specify <c>true</c> to use formatting,
        /// <c>false</c> otherwise.</param>
        /// <param name="compact">Specify <c>true</c> to generate compact
        /// parameters text (used during formatting code template) or
        /// <c>false</c> to generate full list of parameters.</param>
        /// <returns>The parameter text.</returns>
        protected virtual string GetParamText(bool useFormatting,
            bool compact)
        {
            var result = string.Empty;
            if (Parameters != null)
            {
                for (int i = 0; i < Parameters.Count; i++)
                {
                    var item = Parameters[i];

                    // A parameter's own Text wins over the qualifier, type and name built from its
                    // parts; compact mode always uses the name alone.
                    var text = compact ? item.Name : (item.Text !=
                        string.Empty) ? item.Text :
                        JoinWithSpace(this.GetQualifier(item.Qualifier,
                        useFormatting), this.GetDataType(item.DataType,
                        IsBuiltInType(item.DataType), useFormatting),
                        item.Name);
                    // The parameter being typed is shown in bold; a CurrentParamIndex outside the
                    // list bolds nothing.
                    if (useFormatting && (i == CurrentParamIndex))
                    {
                        text = SyntaxConsts.DefaultBoldTag + text +
                            SyntaxConsts.DefaultBoldEndTag;
                    }

                    result = result == string.Empty ? text :
                        result + ", " + text;
                }
            }

            if (MemberType == CodeCompletionMemberType.Property)
            {
                // A property without parameters yields an empty string, while methods always get
                // parentheses, so a method without parameters shows "()".
                return result == string.Empty ? result :
                    "[" + result + "]";
            }
            else
            {
                return "(" + result + ")";
            }
        }

        /// <summary>
        ///  Gets the description of the member (datatype "string" maybe).
        /// </summary>
        /// <param name="useFormatting">Specify true to use html formatting,
        /// false otherwise.</param>
        /// <returns>Member description.</returns>
        protected virtual string GetDescription(bool useFormatting)
        {
            var result = fullDescription ? JoinWithSpace(
                        this.GetQualifier(Qualifier, useFormatting),
                        this.GetDataType(DataType, IsBuiltInType(DataType),
                        useFormatting),
                        this.GetQualifiedName(DisplayText,
                            MemberType,
                            IsBuiltInType(DisplayText), useFormatting)) : string.Empty;

            switch (MemberType)
            {
                case CodeCompletionMemberType.Method:
                case CodeCompletionMemberType.Property:
                case CodeCompletionMemberType.ExtensionMethod:
                    // If the current parameter has a description, only that description is
                    // returned, replacing the whole signature while arguments are being typed.
                    if ((Parameters != null) && (CurrentParamIndex >= 0) &&
                        (CurrentParamIndex < Parameters.Count))
                    {
                        // With formatting on, only the first match of the parameter name is not
                        // singled out; every ordinal match is made bold italic with a colon, so a
                        // name that also occurs inside other words gets marked there too.
                        var paramDesc = (useFormatting) &&
                            Parameters[CurrentParamIndex].Description !=
                            string.Empty ? Parameters[CurrentParamIndex].
                            Description.Replace(
                            Parameters[CurrentParamIndex].Name,
                            "<b><i>" + Parameters[CurrentParamIndex].
                            Name + ":</i></b>", StringComparison.Ordinal) : Parameters[CurrentParamIndex].Description;

                        if (paramDesc != string.Empty)
                        {
                            return paramDesc;
                        }
                    }

                    if (fullDescription)
                    {
                        result += this.ParamText;
                        if (Overloads > 0)
                        {
                            // For example, with Overloads equal to 2, the overload note formatted
                            // with 2 is added after the signature.
                            result = JoinWithSpace(result, string.Format(StringConsts.MethodOverloads, Overloads));
                        }
                    }

                    break;
            }

            return result;
        }

        private CodeCompletionCategory GetCategoryInfo(int memberType)
        {
            Func<string, string, CodeCompletionCategory> getResult = (string categoryName, string categoryDisplayName) =>
             {
                 // The member type's number doubles as the category key, so every member of the
                 // same type shares a category.
                 return new CodeCompletionCategory(memberType.ToString(), categoryName,
                 categoryDisplayName, memberType);
             };

            switch (memberType)
            {
                case CodeCompletionMemberType.Namespace:
                    return getResult(SyntaxParserConsts.CategoryNamespaces,
                          StringConsts.CategoryNamespaces);
                case CodeCompletionMemberType.Class:
                    return getResult(SyntaxParserConsts.CategoryClasses,
                          StringConsts.CategoryClasses);
                case CodeCompletionMemberType.Constant:
                    return getResult(SyntaxParserConsts.CategoryConstants,
                          StringConsts.CategoryConstants);
                case CodeCompletionMemberType.Delegate:
                    return getResult(SyntaxParserConsts.CategoryDelegates,
                          StringConsts.CategoryDelegates);
                case CodeCompletionMemberType.Enum:
                    return getResult(SyntaxParserConsts.CategoryEnums,
                          StringConsts.CategoryEnums);
                case CodeCompletionMemberType.Field:
                // Enum items are listed under the fields category.
                case CodeCompletionMemberType.EnumItem:
                    return getResult(SyntaxParserConsts.CategoryFields,
                          StringConsts.CategoryFields);
                case CodeCompletionMemberType.Event:
                    return getResult(SyntaxParserConsts.CategoryEvents,
                          StringConsts.CategoryEvents);
                case CodeCompletionMemberType.Interface:
                    return getResult(SyntaxParserConsts.CategoryInterfaces,
                          StringConsts.CategoryInterfaces);
                case CodeCompletionMemberType.Method:
                    return getResult(SyntaxParserConsts.CategoryMethods,
                          StringConsts.CategoryMethods);
                case CodeCompletionMemberType.ExtensionMethod:
                    return getResult(SyntaxParserConsts.CategoryExtensionMethods,
                        StringConsts.CategoryExtensionMethods);
                case CodeCompletionMemberType.Property:
                    return getResult(SyntaxParserConsts.CategoryProperties,
                          StringConsts.CategoryProperties);
                case CodeCompletionMemberType.Structure:
                    return getResult(SyntaxParserConsts.CategoryStructs,
                          StringConsts.CategoryStructs);
                case CodeCompletionMemberType.CodeSnippet:
                    return getResult(SyntaxParserConsts.CategorySnippets,
                          StringConsts.CategorySnippets);
                case CodeCompletionMemberType.Keyword:
                    return getResult(SyntaxParserConsts.CategoryKeywords,
                          StringConsts.CategoryKeywords);
            }

            // Unlisted member types return null, and the Category getter then falls back to the
            // shared uncategorized instance.
            return null;
        }
    }
}
