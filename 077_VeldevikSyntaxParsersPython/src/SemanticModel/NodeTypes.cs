/*
 * Node kinds, node options and token kinds under the names the semantic model's contexts use.
 * Each constant points at the node or token kind PythonParser produces for that construct, so the
 * contexts read the parser's tree.
 */
namespace Veldevik.Syntax.Parsers.Python.SemanticModel
{
    /// <summary>
    /// Node kinds that the block, class and IronPython contexts test.
    /// </summary>
    public static class NodeType
    {
        /// <summary>The root node.</summary>
        public const int Module = (int)PythonNodeType.Module;
        /// <summary>An assignment statement.</summary>
        public const int AssignmentExpression = (int)PythonNodeType.AssignmentStatement;
        /// <summary>A global statement.</summary>
        public const int GlobalStatement = (int)PythonNodeType.GlobalStatement;
        /// <summary>The names of an assignment's target side or of a global statement.</summary>
        public const int NameList = (int)PythonNodeType.ExpressionList;
        /// <summary>A list of expressions.</summary>
        public const int ExpressionList = (int)PythonNodeType.ExpressionList;
        /// <summary>A tuple.</summary>
        public const int TupleExpression = (int)PythonNodeType.TupleExpression;
        /// <summary>A literal or a name.</summary>
        public const int LiteralExpression = (int)PythonNodeType.LiteralExpression;
        /// <summary>A declared variable name.</summary>
        public const int LocalName = (int)PythonNodeType.VariableDeclarator;
        /// <summary>The base class list of a class.</summary>
        public const int Inheritance = (int)PythonNodeType.BaseList;
        /// <summary>A field.</summary>
        public const int Field = (int)PythonNodeType.Field;
        /// <summary>A decorator.</summary>
        public const int Decorator = (int)PythonNodeType.Decorator;
        /// <summary>A function or method.</summary>
        public const int Method = (int)PythonNodeType.Method;
        /// <summary>A dotted name in an expression ('System.Text.StringBuilder'): an attribute access.</summary>
        public const int QualifiedName = (int)PythonNodeType.MemberAccessExpression;
    }

    /// <summary>
    /// Node kinds that the module, method, lambda and for-statement contexts test.
    /// </summary>
    public static class PythonCommonTokens
    {
        /// <summary>A call.</summary>
        public const int FunctionCallExpression = (int)PythonNodeType.InvocationExpression;
        /// <summary>The argument list of a call.</summary>
        public const int ArgsList = (int)PythonNodeType.ArgumentList;
        /// <summary>The loop variables of a for statement.</summary>
        public const int DeclarationStatement = (int)PythonNodeType.ForInitializer;
        /// <summary>The parameter list of a lambda.</summary>
        public const int Lambda = (int)PythonNodeType.LambdaParameterList;
        /// <summary>A lambda parameter.</summary>
        public const int ParameterElement = (int)PythonNodeType.ParameterListMember;
        /// <summary>The node that carries a function's doc comment: its body block.</summary>
        public const int Description = (int)PythonNodeType.BlockStatement;
        /// <summary>A parameter list.</summary>
        public const int ParameterList = (int)PythonNodeType.ParameterList;
        /// <summary>A parameter.</summary>
        public const int Parameter = (int)PythonNodeType.Parameter;
        /// <summary>A class.</summary>
        public const int ClassDeclaration = (int)PythonNodeType.Class;
        /// <summary>A struct.</summary>
        public const int StructDefinition = (int)PythonNodeType.Struct;
        /// <summary>A function.</summary>
        public const int MethodDeclaration = (int)PythonNodeType.Method;
        /// <summary>A field.</summary>
        public const int FieldDeclaration = (int)PythonNodeType.Field;
        /// <summary>An assignment statement.</summary>
        public const int AssignmentStatement = (int)PythonNodeType.AssignmentStatement;
        /// <summary>An import statement.</summary>
        public const int UsingStatement = (int)PythonNodeType.Imports;
        /// <summary>One imported name.</summary>
        public const int NamePath = (int)PythonNodeType.Import;
        /// <summary>The alias of an imported name.</summary>
        public const int Alias = (int)PythonNodeType.ImportAlias;
    }

    /// <summary>
    /// Node options the semantic model tests.
    /// </summary>
    public static class ParserNodeOptions
    {
        /// <summary>Set on nodes that name something; the semantic model resolves only these.</summary>
        public const SyntaxNodeOptions IsId = PythonParser.PythonNodeOptions.ReferenceFlag;
    }

    /// <summary>
    /// Literal token kinds that type a literal (the "Type Specifier" attribute the parser stores).
    /// </summary>
    public static class TokenType
    {
        /// <summary>An integer literal.</summary>
        public const int KeywordInt = (int)PythonLexerToken.Integer_Literal;
        /// <summary>A float literal.</summary>
        public const int KeywordFloat = (int)PythonLexerToken.Float_Literal;
        /// <summary>A float literal with an exponent.</summary>
        public const int KeywordDecimal = (int)PythonLexerToken.Double_Literal;
        /// <summary>True.</summary>
        public const int KeywordBool = (int)PythonLexerToken.True;
        /// <summary>A double-quoted string literal.</summary>
        public const int KeywordString = (int)PythonLexerToken.String_Literal;
        /// <summary>A single-quoted string literal.</summary>
        public const int KeywordChar = (int)PythonLexerToken.Character_Literal;
    }
}
