using Veldevik.Syntax;
using Veldevik.Syntax.Parsers.Advanced;

using System;

namespace Veldevik.Syntax.CodeCompletion
{
    /// <summary>
    /// Provides compeletion list provider for C# support that reads types from
    /// assemblies.
    /// </summary>
    public class CsRepository : ReflectionRepository
    {
        #region Constructors

        /// <summary>
        /// Initializes an instance of the <see cref="CsRepository"/>.
        /// </summary>
        /// <param name="caseSensitive">Specify whether the repository is case
        /// sensitive.</param>
        /// <include file='..\Docs\CodeComments.xml'
        /// path='CodeComments/Constructors/DefaultConstructor[@name="Repository"]/*'/>
        public CsRepository(bool caseSensitive, ISyntaxTree syntaxTree)
            : base(caseSensitive, syntaxTree)
        {
        }

        #endregion Constructors

        #region Overridden Methods

        /// <summary>
        /// Gets special member's type that is implemented in the
        /// <see cref="AssemblyReflectionInternal"/> class.
        /// </summary>
        /// <param name="text">The text string.</param>
        /// <param name="node">The node where the event occured.</param>
        /// <param name="name">Name for the highlighting.</param>
        /// <param name="position">Position of the completion list.</param>
        /// <param name="endPos">The end position.</param>
        /// <param name="scope">Scope for the highlighting.</param>
        /// <returns>The member specified for the highlighting.</returns>
        public override object? GetSpecialMemberType(
            string text, ISyntaxNode node, ref string name,
            ref System.Drawing.Point position, ref System.Drawing.Point endPos, out CodeCompletionScope scope)
        {
            object? member = base.GetSpecialMemberType(text, node, ref name,
                ref position, ref endPos, out scope);
            if (member == null)
            {
                // This runs only when the base finds nothing: typing "override" inside a
                // declaration opens a list of overridable members of the declaring node.
                if (IsDeclarationReference(node, false))
                {
                    if (text.Trim().EndsWith(CsLexerToken.Override.ToString(),
                        StringComparison.OrdinalIgnoreCase))
                    {
                        // The Ctrl flag makes FillMembers hook the popup close, which inserts a
                        // full override template.
                        scope = CodeCompletionScope.CsharpOverride | CodeCompletionScope.Ctrl;
                        member = GetDeclarationNode(node);
                        return member;
                    }
                }
            }

            return member;
        }

        /// <summary>
        /// Load provider items that are found by the
        /// <see cref="GetSpecialMemberType"/> method and filled by the
        /// <see cref="AssemblyReflectionInternal"/> class,
        /// to the <see cref="IListMembers"/> interface. Used to load
        /// not the whole list of available objects but only special ones
        /// (e.g called anytime user types a dot after a token).
        /// </summary>
        /// <param name="node">Node where the cursor is in.</param>
        /// <param name="position">Position in the text.</param>
        /// <param name="members"><see cref="IListMembers"/> interface that
        /// should be filled.</param>
        /// <param name="member">Type of the lowest member the token is pointing
        /// to.</param>
        /// <param name="name">Name for the highlighting.</param>
        /// <param name="scope">Scope for the highlighting.</param>
        /// <param name="selIndex">Selection index.</param>
        public override void FillMembers(ISyntaxNode node, System.Drawing.Point position,
            IListMembers members, object? member, string name,
            CodeCompletionScope scope, ref int selIndex)
        {
            // The handler is detached on every fill and attached again only when a Ctrl-scoped
            // list is filled.
            base.FillMembers(node, position, members, member, name, scope, ref selIndex);
            members.ClosePopup -= CompleteBaseMember;
            if ((scope & CodeCompletionScope.Ctrl) != 0)
            {
                members.ClosePopup += CompleteBaseMember;
            }
        }

        /// <summary>
        /// Finds declaration of the given type.
        /// </summary>
        /// <param name="text">Text to match.</param>
        /// <param name="node">Node that contains the text (where start node is specified)
        /// for the <paramref name="text"/> parameter. For the IntelliSense it is usually a text line.</param>
        /// <param name="position">Position of the text in the <paramref name="node"/> node
        /// that will be used as a start</param>
        /// <returns>The declaration of the member.</returns>
        public override object? FindDeclaration(string text, ISyntaxNode node, System.Drawing.Point position)
        {
            // A declaration node is its own declaration, so no lookup is needed.
            if (IsDeclarationReference(node, false)) return node;

            object? def = base.FindDeclaration(text, node, position);
            if (def != null) return def;

            //find declaration reference found by the custom parser:
            ISyntaxAttribute attr = node.FindAttribute("Declaration Reference");
            // The custom parser's "Declaration Reference" attribute is the last fallback, and the
            // result is null when it is missing.
            if (attr == null) return null;
            return attr.Value;
        }

        protected override bool IsBuiltInType(string dataType)
        {
            // Unlike CsListMember, this list also accepts CLR names such as Int32, Boolean and
            // SByte, since reflected types carry those names.
            switch (dataType.Split('[')[0])
            {
                case "Boolean":
                case "decimal":
                case "Single":
                case "double":
                case "single":
                case "UInt16":
                case "UInt32":
                case "UInt64":
                case "object":
                case "string":
                case "ushort":
                case "sshort":
                case "SByte":
                case "ubyte":
                case "sbyte":
                case "Int16":
                case "Int32":
                case "Int64":
                case "short":
                case "float":
                case "ulong":
                case "slong":
                case "void":
                case "char":
                case "byte":
                case "bool":
                case "long":
                case "uint":
                case "sint":
                case "int":
                case "unsigned":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets the data type of the node.
        /// </summary>
        /// <param name="node">Reference to return type of which is saught.</param>
        /// <param name="refNode">Reference node that is queried.</param>
        /// <param name="keepPointer">If <b>true</b> the pointer symbol
        /// is removed from resulting node, otherwise kept as
        /// part of the type name.</param>
        /// <param name="resolveType">If <b>true</b> type will be resolved
        /// (e.g. var type will be replaced with the constructor type).</param>
        /// <param name="position">Position that will be used if the node
        /// is a member access node.</param>
        /// <param name="isArray">If <b>true</b> the node is an element of array.</param>
        /// <param name="pointerType">Pointer index (less than zero means start
        /// pointer, greater than zero is a end pointer).</param>
        /// <returns>The name (type) of the node (lowest member of the list).</returns>
        protected override string GetNodeDataType(ISyntaxNode node, ISyntaxNode? refNode,
            bool keepPointer, bool resolveType, ref System.Drawing.Point position, ref bool isArray,
            ref int pointerType)
        {
            string type = base.GetNodeDataType(node, refNode, keepPointer, resolveType, ref position, ref isArray, ref pointerType);

            if (type.EndsWith("*"))
            {
                var temp = type.TrimEnd('*');
                // The count of trailing stars is the pointer depth, for example "int**" gives 2,
                // and it is set even when the stars are kept.
                pointerType = type.Length - temp.Length;
                if (!keepPointer)
                {
                    type = temp;
                }
            }

            return type;
        }

        /// <summary>
        /// Gets the member access type of the node.
        /// </summary>
        /// <param name="node">Reference to return type of which is saught.</param>
        /// <param name="refNode">Reference node that is queried.</param>
        /// <param name="name">Name of the member (field) accurence of which is saught.</param>
        /// <param name="position">Position that will be used if the node
        /// is a member access node.</param>
        /// <param name="scope">It returns <see cref="CodeCompletionScope"/>
        /// for the result.</param>
        /// <param name="pointerType">Pointer index (less than zero means start
        /// pointer, greater than zero is a end pointer).</param>
        /// <returns>The data type of the member access node where the name as a member
        /// is found.</returns>
        protected override object? GetMemberAccessType(ISyntaxNode node, ISyntaxNode refNode, ref string name,
            ref System.Drawing.Point position, out CodeCompletionScope scope, out int pointerType)
        {
            object? type = base.GetMemberAccessType(node, refNode, ref name, ref position, out scope, out pointerType);
            if (type != null)
            {
                switch (node.NodeType)
                {
                    case (int)NetNodeType.MemberAccessExpression:
                        // "." cannot follow a pointer, so a member access on any pointer depth
                        // gives no members.
                        if (pointerType > 0) return null;
                        break;
                    case (int)NetNodeType.PointerMemberAccessExpression:
                        // "->" dereferences exactly one level, so only a single pointer resolves;
                        // "int**" and non-pointers do not.
                        if (pointerType != 1) return null;
                        break;
                }
            }

            return type;
        }

        #endregion Overridden Methods

        #region Supporting Methods

        /// <summary>
        /// Executed when a popup is about to close. Checks if base member is called (<br />
        /// or any other special member which requires tab to be pressed to complete it) and<br />
        /// call the method to call the new function/sub / property with parameters.
        /// </summary>
        /// <param name="sender">Specify sender class.</param>
        /// <param name="e">Event arguments that contain information about the event.</param>
        protected virtual void CompleteBaseMember(object sender, ClosingEventArgs e)
        {
            if (e.Provider != null)
            {
                int selIndex = e.Provider.SelIndex;
                // The handler does nothing when nothing is selected or the index is out of range.
                if ((selIndex >= 0) && (selIndex < e.Provider.Count))
                {
                    var member = e.Provider[selIndex] as IListMember;
                    // The selected member's full override template replaces the whole current
                    // line, from column 0 to int.MaxValue, and smart formatting then indents it.
                    e.Text = member.GetTemplate(false);
                    e.InsertText = string.Empty;
                    e.StartPosition = new System.Drawing.Point(0, e.StartPosition.Y);
                    e.EndPosition = new System.Drawing.Point(int.MaxValue, e.StartPosition.Y);
                    e.NeedSmartFormat = true;
                }
            }
        }

        #endregion Supporting Methods
    }
}
