using System;
using System.Collections.Generic;

namespace Veldevik.Syntax.Parsers.Python
{
	/// <summary>
	/// Token types.
	/// </summary>
	public enum PythonLexerToken
	{
		/// <summary>
		/// And token type value.
		/// </summary>
		And = 0,

		/// <summary>
		/// As token type value.
		/// </summary>
		As = 1,

		/// <summary>
		/// Assert token type value.
		/// </summary>
		Assert = 2,

		/// <summary>
		/// Async token type value.
		/// </summary>
		Async = 3,

		/// <summary>
		/// Await token type value.
		/// </summary>
		Await = 4,

		/// <summary>
		/// Break token type value.
		/// </summary>
		Break = 5,

		/// <summary>
		/// Class token type value.
		/// </summary>
		Class = 6,

		/// <summary>
		/// Continue token type value.
		/// </summary>
		Continue = 7,

		/// <summary>
		/// Def token type value.
		/// </summary>
		Def = 8,

		/// <summary>
		/// Del token type value.
		/// </summary>
		Del = 9,

		/// <summary>
		/// Elif token type value.
		/// </summary>
		Elif = 10,

		/// <summary>
		/// Else token type value.
		/// </summary>
		Else = 11,

		/// <summary>
		/// Except token type value.
		/// </summary>
		Except = 12,

		/// <summary>
		/// Exec token type value.
		/// </summary>
		Exec = 13,

		/// <summary>
		/// False token type value.
		/// </summary>
		False = 14,

		/// <summary>
		/// Finally token type value.
		/// </summary>
		Finally = 15,

		/// <summary>
		/// For token type value.
		/// </summary>
		For = 16,

		/// <summary>
		/// From token type value.
		/// </summary>
		From = 17,

		/// <summary>
		/// Global token type value.
		/// </summary>
		Global = 18,

		/// <summary>
		/// If token type value.
		/// </summary>
		If = 19,

		/// <summary>
		/// Import token type value.
		/// </summary>
		Import = 20,

		/// <summary>
		/// In token type value.
		/// </summary>
		In = 21,

		/// <summary>
		/// Is token type value.
		/// </summary>
		Is = 22,

		/// <summary>
		/// Lambda token type value.
		/// </summary>
		Lambda = 23,

		/// <summary>
		/// None token type value.
		/// </summary>
		None = 24,

		/// <summary>
		/// Nonlocal token type value.
		/// </summary>
		Nonlocal = 25,

		/// <summary>
		/// Not token type value.
		/// </summary>
		Not = 26,

		/// <summary>
		/// Or token type value.
		/// </summary>
		Or = 27,

		/// <summary>
		/// Pass token type value.
		/// </summary>
		Pass = 28,

		/// <summary>
		/// Raise token type value.
		/// </summary>
		Raise = 29,

		/// <summary>
		/// Return token type value.
		/// </summary>
		Return = 30,

		/// <summary>
		/// True token type value.
		/// </summary>
		True = 31,

		/// <summary>
		/// Try token type value.
		/// </summary>
		Try = 32,

		/// <summary>
		/// While token type value.
		/// </summary>
		While = 33,

		/// <summary>
		/// With token type value.
		/// </summary>
		With = 34,

		/// <summary>
		/// Yield token type value.
		/// </summary>
		Yield = 35,

		/// <summary>
		/// Open_brace token type value.
		/// </summary>
		Open_brace = 36,

		/// <summary>
		/// Close_brace token type value.
		/// </summary>
		Close_brace = 37,

		/// <summary>
		/// Open_bracket token type value.
		/// </summary>
		Open_bracket = 38,

		/// <summary>
		/// Close_bracket token type value.
		/// </summary>
		Close_bracket = 39,

		/// <summary>
		/// Open_parens token type value.
		/// </summary>
		Open_parens = 40,

		/// <summary>
		/// Close_parens token type value.
		/// </summary>
		Close_parens = 41,

		/// <summary>
		/// Ellipsis token type value.
		/// </summary>
		Ellipsis = 42,

		/// <summary>
		/// Dot token type value.
		/// </summary>
		Dot = 43,

		/// <summary>
		/// Comma token type value.
		/// </summary>
		Comma = 44,

		/// <summary>
		/// Colon token type value.
		/// </summary>
		Colon = 45,

		/// <summary>
		/// Semicolon token type value.
		/// </summary>
		Semicolon = 46,

		/// <summary>
		/// Tilde token type value.
		/// </summary>
		Tilde = 47,

		/// <summary>
		/// Cav token type value.
		/// </summary>
		Cav = 48,

		/// <summary>
		/// Decorator token type value.
		/// </summary>
		Decorator = 49,

		/// <summary>
		/// Plus token type value.
		/// </summary>
		Plus = 50,

		/// <summary>
		/// Minus token type value.
		/// </summary>
		Minus = 51,

		/// <summary>
		/// Bang token type value.
		/// </summary>
		Bang = 52,

		/// <summary>
		/// Assign token type value.
		/// </summary>
		Assign = 53,

		/// <summary>
		/// Op_lt token type value.
		/// </summary>
		Op_lt = 54,

		/// <summary>
		/// Op_gt token type value.
		/// </summary>
		Op_gt = 55,

		/// <summary>
		/// Bitwise_and token type value.
		/// </summary>
		Bitwise_and = 56,

		/// <summary>
		/// Bitwise_or token type value.
		/// </summary>
		Bitwise_or = 57,

		/// <summary>
		/// Star token type value.
		/// </summary>
		Star = 58,

		/// <summary>
		/// DblStar token type value.
		/// </summary>
		DblStar = 59,

		/// <summary>
		/// Percent token type value.
		/// </summary>
		Percent = 60,

		/// <summary>
		/// Div token type value.
		/// </summary>
		Div = 61,

		/// <summary>
		/// DblDiv token type value.
		/// </summary>
		DblDiv = 62,

		/// <summary>
		/// Carret token type value.
		/// </summary>
		Carret = 63,

		/// <summary>
		/// Dollar token type value.
		/// </summary>
		Dollar = 64,

		/// <summary>
		/// IntDiv token type value.
		/// </summary>
		IntDiv = 65,

		/// <summary>
		/// Interr token type value.
		/// </summary>
		Interr = 66,

		/// <summary>
		/// LineContinuation token type value.
		/// </summary>
		LineContinuation = 67,

		/// <summary>
		/// Op_shift_left token type value.
		/// </summary>
		Op_shift_left = 68,

		/// <summary>
		/// Op_shift_right token type value.
		/// </summary>
		Op_shift_right = 69,

		/// <summary>
		/// Op_le token type value.
		/// </summary>
		Op_le = 70,

		/// <summary>
		/// Op_ge token type value.
		/// </summary>
		Op_ge = 71,

		/// <summary>
		/// Op_eq token type value.
		/// </summary>
		Op_eq = 72,

		/// <summary>
		/// Op_ne token type value.
		/// </summary>
		Op_ne = 73,

		/// <summary>
		/// Dbl_mult_assign token type value.
		/// </summary>
		Dbl_mult_assign = 74,

		/// <summary>
		/// Op_mult_assign token type value.
		/// </summary>
		Op_mult_assign = 75,

		/// <summary>
		/// Dbl_div_assign token type value.
		/// </summary>
		Dbl_div_assign = 76,

		/// <summary>
		/// Op_div_assign token type value.
		/// </summary>
		Op_div_assign = 77,

		/// <summary>
		/// Op_mod_assign token type value.
		/// </summary>
		Op_mod_assign = 78,

		/// <summary>
		/// Op_add_assign token type value.
		/// </summary>
		Op_add_assign = 79,

		/// <summary>
		/// Op_sub_assign token type value.
		/// </summary>
		Op_sub_assign = 80,

		/// <summary>
		/// Op_shift_left_assign token type value.
		/// </summary>
		Op_shift_left_assign = 81,

		/// <summary>
		/// Op_shift_right_assign token type value.
		/// </summary>
		Op_shift_right_assign = 82,

		/// <summary>
		/// Op_and_assign token type value.
		/// </summary>
		Op_and_assign = 83,

		/// <summary>
		/// Op_xor_assign token type value.
		/// </summary>
		Op_xor_assign = 84,

		/// <summary>
		/// Op_or_assign token type value.
		/// </summary>
		Op_or_assign = 85,

		/// <summary>
		/// Int token type value.
		/// </summary>
		Int = 86,

		/// <summary>
		/// Float token type value.
		/// </summary>
		Float = 87,

		/// <summary>
		/// Double token type value.
		/// </summary>
		Double = 88,

		/// <summary>
		/// Char token type value.
		/// </summary>
		Char = 89,

		/// <summary>
		/// String token type value.
		/// </summary>
		String = 90,

		/// <summary>
		/// Bool token type value.
		/// </summary>
		Bool = 91,

		/// <summary>
		/// Integer_Literal token type value.
		/// </summary>
		Integer_Literal = 92,

		/// <summary>
		/// Float_Literal token type value.
		/// </summary>
		Float_Literal = 93,

		/// <summary>
		/// Double_Literal token type value.
		/// </summary>
		Double_Literal = 94,

		/// <summary>
		/// Imag_Literal token type value.
		/// </summary>
		Imag_Literal = 95,

		/// <summary>
		/// Character_Literal token type value.
		/// </summary>
		Character_Literal = 96,

		/// <summary>
		/// String_Literal token type value.
		/// </summary>
		String_Literal = 97,

		/// <summary>
		/// Byte_Literal token type value.
		/// </summary>
		Byte_Literal = 98,

		/// <summary>
		/// Identifier_Literal token type value.
		/// </summary>
		Identifier_Literal = 99,

		/// <summary>
		/// Method_Literal token type value.
		/// </summary>
		Method_Literal = 100,

		/// <summary>
		/// Type_Literal token type value.
		/// </summary>
		Type_Literal = 101,

		/// <summary>
		/// Comment_Literal token type value.
		/// </summary>
		Comment_Literal = 102,

		/// <summary>
		/// Whitespace_Literal token type value.
		/// </summary>
		Whitespace_Literal = 103,
	}

	/// <summary>
	/// Contains all node types.
	/// </summary>
	public enum PythonNodeType
	{
		#region Images

		/// <summary>
		/// No image defined.
		/// </summary>
		None = 0,

		/// <summary>
		/// Unit members.
		/// </summary>
		Unit = 1,

		/// <summary>
		/// Using list members.
		/// </summary>
		UsingList = 2,

		/// <summary>
		/// Using members.
		/// </summary>
		Using = 3,

		/// <summary>
		/// Using alias members.
		/// </summary>
		UsingAlias = 4,

		/// <summary>
		/// Namespace members.
		/// </summary>
		Namespace = 5,

		/// <summary>
		/// Class members.
		/// </summary>
		Class = 6,

		/// <summary>
		/// Struct members.
		/// </summary>
		Struct = 7,

		/// <summary>
		/// Interface members.
		/// </summary>
		Interface = 8,

		/// <summary>
		/// Field members.
		/// </summary>
		Field = 9,

		/// <summary>
		/// Local variable members.
		/// </summary>
		LocalVariable = 10,

		/// <summary>
		/// Method members.
		/// </summary>
		Method = 11,

		/// <summary>
		/// Decorator members.
		/// </summary>
		Decorator = 12,

		/// <summary>
		/// Parameter members.
		/// </summary>
		Parameter = 13,

		/// <summary>
		/// Parameter list members.
		/// </summary>
		ParameterList = 14,

		/// <summary>
		/// Lambda expression members.
		/// </summary>
		LambdaExpression = 15,

		/// <summary>
		/// Lambda parameter members.
		/// </summary>
		LambdaParameter = 16,

		/// <summary>
		/// Lambda parameter list members.
		/// </summary>
		LambdaParameterList = 17,

		/// <summary>
		/// Argument members.
		/// </summary>
		Argument = 18,

		/// <summary>
		/// Argument list members.
		/// </summary>
		ArgumentList = 19,

		/// <summary>
		/// Variable initializer members.
		/// </summary>
		VariableInitializer = 20,

		/// <summary>
		/// Identifier members.
		/// </summary>
		Identifier = 21,

		/// <summary>
		/// Name members.
		/// </summary>
		Name = 22,

		/// <summary>
		/// Type members.
		/// </summary>
		Type = 23,

		/// <summary>
		/// Type list members.
		/// </summary>
		TypeList = 24,

		/// <summary>
		/// Tuple members list members.
		/// </summary>
		TupleMembersList = 25,

		/// <summary>
		/// Tuple member members.
		/// </summary>
		TupleMember = 26,

		/// <summary>
		/// Base type members.
		/// </summary>
		BaseType = 27,

		/// <summary>
		/// Modifier members.
		/// </summary>
		Modifier = 28,

		/// <summary>
		/// Assignment statement members.
		/// </summary>
		AssignmentStatement = 29,

		/// <summary>
		/// If statement members.
		/// </summary>
		IfStatement = 30,

		/// <summary>
		/// Else statement members.
		/// </summary>
		ElseStatement = 31,

		/// <summary>
		/// While statement members.
		/// </summary>
		WhileStatement = 32,

		/// <summary>
		/// For statement members.
		/// </summary>
		ForStatement = 33,

		/// <summary>
		/// For condition statement members.
		/// </summary>
		ForConditionStatement = 34,

		/// <summary>
		/// For initializer statement members.
		/// </summary>
		ForInitializerStatement = 35,

		/// <summary>
		/// Assert statement members.
		/// </summary>
		AssertStatement = 36,

		/// <summary>
		/// Break statement members.
		/// </summary>
		BreakStatement = 37,

		/// <summary>
		/// Continue statement members.
		/// </summary>
		ContinueStatement = 38,

		/// <summary>
		/// Return statement members.
		/// </summary>
		ReturnStatement = 39,

		/// <summary>
		/// Try statement members.
		/// </summary>
		TryStatement = 40,

		/// <summary>
		/// Catch statement members.
		/// </summary>
		CatchStatement = 41,

		/// <summary>
		/// Finally statement members.
		/// </summary>
		FinallyStatement = 42,

		/// <summary>
		/// Block statement members.
		/// </summary>
		BlockStatement = 43,

		/// <summary>
		/// Expression statement members.
		/// </summary>
		ExpressionStatement = 44,

		/// <summary>
		/// Pass statement members.
		/// </summary>
		PassStatement = 45,

		/// <summary>
		/// Del statement members.
		/// </summary>
		DelStatement = 46,

		/// <summary>
		/// Print statement members.
		/// </summary>
		PrintStatement = 47,

		/// <summary>
		/// Yield statement members.
		/// </summary>
		YieldStatement = 48,

		/// <summary>
		/// Raise statement members.
		/// </summary>
		RaiseStatement = 49,

		/// <summary>
		/// Global statement members.
		/// </summary>
		GlobalStatement = 50,

		/// <summary>
		/// Exec statement members.
		/// </summary>
		ExecStatement = 51,

		/// <summary>
		/// Else if statement members.
		/// </summary>
		ElseIfStatement = 52,

		/// <summary>
		/// With statement members.
		/// </summary>
		WithStatement = 53,

		/// <summary>
		/// With statement member members.
		/// </summary>
		WithStatementMember = 54,

		/// <summary>
		/// Assignment members.
		/// </summary>
		Assignment = 55,

		/// <summary>
		/// Expression list members.
		/// </summary>
		ExpressionList = 56,

		/// <summary>
		/// Expression members.
		/// </summary>
		Expression = 57,

		/// <summary>
		/// Key datum list members.
		/// </summary>
		KeyDatumList = 58,

		/// <summary>
		/// Key datum members.
		/// </summary>
		KeyDatum = 59,

		/// <summary>
		/// Conditional expression members.
		/// </summary>
		ConditionalExpression = 60,

		/// <summary>
		/// Assignment expression members.
		/// </summary>
		AssignmentExpression = 61,

		/// <summary>
		/// Conditional or expression members.
		/// </summary>
		ConditionalOrExpression = 62,

		/// <summary>
		/// Conditional and expression members.
		/// </summary>
		ConditionalAndExpression = 63,

		/// <summary>
		/// Inclusive or expression members.
		/// </summary>
		InclusiveOrExpression = 64,

		/// <summary>
		/// Exclusive or expression members.
		/// </summary>
		ExclusiveOrExpression = 65,

		/// <summary>
		/// And expression members.
		/// </summary>
		AndExpression = 66,

		/// <summary>
		/// Not expression members.
		/// </summary>
		NotExpression = 67,

		/// <summary>
		/// Equality expression members.
		/// </summary>
		EqualityExpression = 68,

		/// <summary>
		/// Relational expression members.
		/// </summary>
		RelationalExpression = 69,

		/// <summary>
		/// As is expression members.
		/// </summary>
		AsIsExpression = 70,

		/// <summary>
		/// In expression members.
		/// </summary>
		InExpression = 71,

		/// <summary>
		/// Shift expression members.
		/// </summary>
		ShiftExpression = 72,

		/// <summary>
		/// Additive expression members.
		/// </summary>
		AdditiveExpression = 73,

		/// <summary>
		/// Multiplicative expression members.
		/// </summary>
		MultiplicativeExpression = 74,

		/// <summary>
		/// Prefixed unary expression members.
		/// </summary>
		PrefixedUnaryExpression = 75,

		/// <summary>
		/// Primary expression members.
		/// </summary>
		PrimaryExpression = 76,

		/// <summary>
		/// Attribute reference expression members.
		/// </summary>
		AttributeRefExpression = 77,

		/// <summary>
		/// Subscription expression members.
		/// </summary>
		SubscriptionExpression = 78,

		/// <summary>
		/// Slicing expression members.
		/// </summary>
		SlicingExpression = 79,

		/// <summary>
		/// Slice list members.
		/// </summary>
		SliceList = 80,

		/// <summary>
		/// Slice expression members.
		/// </summary>
		SliceExpression = 81,

		/// <summary>
		/// Invocation expression members.
		/// </summary>
		InvocationExpression = 82,

		/// <summary>
		/// Parenthesized expression members.
		/// </summary>
		ParenthesizedExpression = 83,

		/// <summary>
		/// List display expression members.
		/// </summary>
		ListDisplayExpression = 84,

		/// <summary>
		/// Dict display expression members.
		/// </summary>
		DictDisplayExpression = 85,

		/// <summary>
		/// Set display expression members.
		/// </summary>
		SetDisplayExpression = 86,

		/// <summary>
		/// String conversion expression members.
		/// </summary>
		StringConversionExpression = 87,

		/// <summary>
		/// Yield expression members.
		/// </summary>
		YieldExpression = 88,

		/// <summary>
		/// Member access expression members.
		/// </summary>
		MemberAccessExpression = 89,

		#endregion

		#region Names the parser and the semantic model use

		// Other names for the members above: the parser and the semantic model were written with
		// different names for the same node kinds, so each such name points at the member above.

		/// <summary>The compilation unit (root node).</summary>
		CompilationUnit = Unit,
		/// <summary>The module (root node) as the semantic model names it.</summary>
		Module = Unit,
		/// <summary>Import statement ('import a' or 'from m import a').</summary>
		Imports = UsingList,
		/// <summary>Import statement as the semantic model names it.</summary>
		UsingModuleDirective = UsingList,
		/// <summary>One imported name.</summary>
		Import = Using,
		/// <summary>Imported names as the semantic model names them.</summary>
		FromUsingList = Using,
		/// <summary>Alias of an imported name ('as x').</summary>
		ImportAlias = UsingAlias,
		/// <summary>Class declaration as the semantic model names it.</summary>
		ClassDeclaration = Class,
		/// <summary>Interface declaration as the semantic model names it.</summary>
		InterfaceDeclaration = Interface,
		/// <summary>Function parameter as the semantic model names it.</summary>
		FunctionParameter = Parameter,
		/// <summary>Lambda parameter as the parser names it.</summary>
		ParameterListMember = LambdaParameter,
		/// <summary>Lambda parameter as the semantic model names it.</summary>
		AnonymousFunctionParameter = LambdaParameter,
		/// <summary>Lambda expression as the semantic model names it.</summary>
		AnonymousFunctionExpression = LambdaExpression,
		/// <summary>Base class list.</summary>
		BaseList = BaseType,
		/// <summary>Assignment statement as the parser names it.</summary>
		AssignmentNode = AssignmentStatement,
		/// <summary>If statement as the semantic model names it.</summary>
		BinaryIfStatement = IfStatement,
		/// <summary>Elif part of an if statement.</summary>
		ElifStatement = ElseIfStatement,
		/// <summary>Except part of a try statement.</summary>
		ExceptStatement = CatchStatement,
		/// <summary>Except part as the semantic model names it.</summary>
		ExceptClause = CatchStatement,
		/// <summary>Finally part as the semantic model names it.</summary>
		FinallyClause = FinallyStatement,
		/// <summary>Statement block as the semantic model names it.</summary>
		SuiteStatement = BlockStatement,
		/// <summary>For statement as the semantic model names it.</summary>
		ForInStatement = ForStatement,
		/// <summary>The loop variables of a for statement.</summary>
		ForInitializer = ForInitializerStatement,
		/// <summary>The loop variables as the semantic model names them.</summary>
		IdList = ForInitializerStatement,
		/// <summary>Expression statement as the parser names it.</summary>
		ExpressionNode = ExpressionStatement,
		/// <summary>One item of a with statement.</summary>
		WithItem = WithStatementMember,
		/// <summary>Raise (throw) statement.</summary>
		ThrowStatement = RaiseStatement,
		/// <summary>A list of expressions as the semantic model names it (assignment sides, operands).</summary>
		Operand = ExpressionList,
		/// <summary>'or' expression.</summary>
		AndOrExpression = ConditionalOrExpression,
		/// <summary>'|' expression.</summary>
		BitwiseOrAndExpression = InclusiveOrExpression,
		/// <summary>'^' expression.</summary>
		CaretAndExpression = ExclusiveOrExpression,
		/// <summary>'is' expression.</summary>
		IsOpExpression = AsIsExpression,
		/// <summary>'+' and '-' expressions as the semantic model names them.</summary>
		AddExpression = AdditiveExpression,
		/// <summary>Unary expression as the semantic model names it.</summary>
		NegationExpression = PrefixedUnaryExpression,
		/// <summary>'==' and '!=' expressions as the semantic model names them.</summary>
		EqualsExpression = EqualityExpression,
		/// <summary>Comparison expressions as the semantic model names them.</summary>
		GreaterThanExpression = RelationalExpression,
		/// <summary>Attribute access ('a.b') as the parser names it.</summary>
		PropertyExpression = MemberAccessExpression,
		/// <summary>Subscription ('a[i]') as the parser names it.</summary>
		ElementIndex = SubscriptionExpression,
		/// <summary>Subscription as the semantic model names it.</summary>
		ElementAccessExpression = SubscriptionExpression,
		/// <summary>List display as the semantic model names it.</summary>
		ElementAccessList = ListDisplayExpression,
		/// <summary>Set display as the semantic model names it.</summary>
		ElementAccessSet = SetDisplayExpression,
		/// <summary>Dict display as the semantic model names it.</summary>
		ElementAccessDict = DictDisplayExpression,

		#endregion

		#region Further node types

		/// <summary>Tuple expression.</summary>
		TupleExpression = 90,
		/// <summary>A literal or a name in an expression.</summary>
		LiteralExpression = 91,
		/// <summary>A declared variable name.</summary>
		VariableDeclarator = 92,
		/// <summary>One part of a dotted name.</summary>
		QualifiedName = 93,
		/// <summary>One base class of a class declaration.</summary>
		BaseSpecifier = 94,
		/// <summary>'&amp;' expression.</summary>
		BitwiseAndExpression = 95,
		/// <summary>Exception class declaration.</summary>
		Exception = 96,
		/// <summary>Metaclass declaration.</summary>
		Metaclass = 97,
		/// <summary>Script file declaration.</summary>
		ScriptFile = 98,
		/// <summary>Enum declaration.</summary>
		Enum = 99,
		/// <summary>Enumeration declaration.</summary>
		EnumerationDeclaration = Enum,
		/// <summary>A type name.</summary>
		Typename = 100,
		/// <summary>Namespace declaration.</summary>
		NamespaceDeclaration = Namespace,
		/// <summary>Type argument list.</summary>
		TypeArgumentList = 101,
		/// <summary>A literal with a type specifier, as the semantic model names it.</summary>
		TypeSpecifier = LiteralExpression,
		/// <summary>Top-level statements.</summary>
		SourceElements = 102,
		/// <summary>Compound statement.</summary>
		CompoundStatement = 103,
		/// <summary>'-' expression (the parser gives both '+' and '-' as AdditiveExpression).</summary>
		MinusExpression = 104,
		/// <summary>'+=' expression.</summary>
		PlusEqualsExpression = 105,
		/// <summary>'-=' expression.</summary>
		MinusEqualsExpression = 106,
		/// <summary>'!=' expression (the parser gives it as EqualityExpression).</summary>
		NotEqualsExpression = 107,
		/// <summary>'&lt;' expression (the parser gives it as RelationalExpression).</summary>
		LessThanExpression = 108,
		/// <summary>Exception class declaration (other spelling).</summary>
		Exeption = Exception,
		/// <summary>Part of a dotted name as the parser names it.</summary>
		ExpressionChild = QualifiedName,

		/// <summary>Names the form designer's Python parser (061) uses.</summary>
		ImportStatement = UsingList,
		ClassDef = BaseType,
		FunctionDeclaration = Method,
		ArgListExpr = ArgumentList,
		ParamList = ParameterList,
		ParameterDeclaration = Parameter,
		Statement = AssignmentStatement,
		PredefinedType = BaseSpecifier,
		IdentifierName = LiteralExpression,
		OrExpression = ConditionalOrExpression,
		SubtractExpression = MinusExpression,
		MultiplyExpression = MultiplicativeExpression,
		MemberExpression = MemberAccessExpression,
		ListExpression = ListDisplayExpression,
		DivideExpression = 109,
		ModuloExpression = 110,
		ArrayExpression = 111,
		ObjectCreationExpression = 112,

		#endregion
	}
}
