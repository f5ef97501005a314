/*
 * Defines one shared ScriptElementKind for each kind of script element, each wrapping a fixed
 * string, with comments giving a source snippet where one fits. Matching a kind depends on the
 * exact text, including spaces as in "local class" and "enum member" and the capitals in "JSX
 * attribute". The fields are static readonly, so every caller sees the same instance and none can
 * be reassigned.
 */
namespace Veldevik.Common.TypeScript.Types
{
    public static class ScriptElementKinds
    {
        public static readonly ScriptElementKind Unknown = new ScriptElementKind("");
        public static readonly ScriptElementKind Warning = new ScriptElementKind("warning");

        // predefined type (void) or keyword (class)
        public static readonly ScriptElementKind Keyword = new ScriptElementKind("keyword");

        // top level script node
        public static readonly ScriptElementKind ScriptElement = new ScriptElementKind("script");

        // module foo {}
        public static readonly ScriptElementKind ModuleElement = new ScriptElementKind("module");

        // class X {}
        public static readonly ScriptElementKind ClassElement = new ScriptElementKind("class");

        // var x = class X {}
        public static readonly ScriptElementKind LocalClassElement = new ScriptElementKind("local class");

        // interface Y {}
        public static readonly ScriptElementKind InterfaceElement = new ScriptElementKind("interface");

        // type T = ...
        public static readonly ScriptElementKind TypeElement = new ScriptElementKind("type");

        // enum E
        public static readonly ScriptElementKind EnumElement = new ScriptElementKind("enum");
        /// <summary>
        /// A member of an enum, such as A in enum E { A }.
        /// </summary>
        public static readonly ScriptElementKind EnumMemberElement = new ScriptElementKind("enum member");

        // Inside module and script only
        // const v = ..
        public static readonly ScriptElementKind VariableElement = new ScriptElementKind("var");

        // Inside function
        public static readonly ScriptElementKind LocalVariableElement = new ScriptElementKind("local var");

        // Inside module and script only
        // function f() { }
        public static readonly ScriptElementKind FunctionElement = new ScriptElementKind("function");

        // Inside function
        public static readonly ScriptElementKind LocalFunctionElement = new ScriptElementKind("local function");

        // class X { [public|private]* foo() {} }
        public static readonly ScriptElementKind MemberFunctionElement = new ScriptElementKind("method");

        // class X { [public|private]* [get|set] foo:number; }
        public static readonly ScriptElementKind MemberGetAccessorElement = new ScriptElementKind("getter");
        /// <summary>
        /// Setter counterpart of the getter above, sharing its snippet.
        /// </summary>
        public static readonly ScriptElementKind MemberSetAccessorElement = new ScriptElementKind("setter");

        // class X { [public|private]* foo:number; }
        // interface Y { foo:number; }
        public static readonly ScriptElementKind MemberVariableElement = new ScriptElementKind("property");

		// class X { constructor() { } }
		public static readonly ScriptElementKind ConstructorImplementationElement = new ScriptElementKind("constructor");

        // interface Y { ():number; }
        public static readonly ScriptElementKind CallSignatureElement = new ScriptElementKind("call");

        // interface Y { []:number; }
        public static readonly ScriptElementKind IndexSignatureElement = new ScriptElementKind("index");

        // interface Y { new():Y; }
        public static readonly ScriptElementKind ConstructSignatureElement = new ScriptElementKind("construct");

        // function foo(*Y*: string)
        public static readonly ScriptElementKind ParameterElement = new ScriptElementKind("parameter");

        /// <summary>
        /// For example T in function f&lt;T&gt;() {}.
        /// </summary>
        public static readonly ScriptElementKind TypeParameterElement = new ScriptElementKind("type parameter");

        /// <summary>
        /// Built-in types such as number or string.
        /// </summary>
        public static readonly ScriptElementKind PrimitiveType = new ScriptElementKind("primitive type");
        /// <summary>
        /// A statement label, such as outer in outer: for (;;) {}.
        /// </summary>
        public static readonly ScriptElementKind Label = new ScriptElementKind("label");
        public static readonly ScriptElementKind Alias = new ScriptElementKind("alias");
        /// <summary>
        /// For variables declared with const.
        /// </summary>
        public static readonly ScriptElementKind ConstElement = new ScriptElementKind("const");
        /// <summary>
        /// For variables declared with let.
        /// </summary>
        public static readonly ScriptElementKind LetElement = new ScriptElementKind("let");
        /// <summary>
        /// A directory entry, for example while completing a path.
        /// </summary>
        public static readonly ScriptElementKind Directory = new ScriptElementKind("directory");
        /// <summary>
        /// The quoted module name in an import or export from a string.
        /// </summary>
        public static readonly ScriptElementKind ExternalModuleName = new ScriptElementKind("external module name");

        /**
         * <JsxTagName attribute1 attribute2={0} />
         */
        public static readonly ScriptElementKind JsxAttribute = new ScriptElementKind("JSX attribute");
    }
}
