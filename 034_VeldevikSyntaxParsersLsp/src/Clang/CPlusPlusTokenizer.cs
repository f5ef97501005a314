/*
 * Line tokenizer that colours C++ source for CPlusPlusParser, which creates it in
 * CreateTokenizer. It lexes as CTokenizer does and adds the
 * C++ keywords.
 */
namespace Veldevik.Syntax.Parsers.Clang
{
    public class CPlusPlusTokenizer : CTokenizer
    {
        public CPlusPlusTokenizer()
        {
        }

        protected override void InitLanguage()
        {
            Scheme.FileType = "C++";
        }

        /// <summary>
        /// Adds the C++ keywords (C++20) to the C ones.
        /// </summary>
        protected override void InitReswords()
        {
            base.InitReswords();
            reswords.UnionWith(new[]
            {
                "alignas", "alignof", "and", "and_eq", "asm", "bitand", "bitor", "bool", "catch", "char8_t",
                "char16_t", "char32_t", "class", "co_await", "co_return", "co_yield", "compl", "concept", "consteval",
                "constexpr", "constinit", "const_cast", "decltype", "delete", "dynamic_cast", "explicit", "export",
                "false", "friend", "mutable", "namespace", "new", "noexcept", "not", "not_eq", "nullptr", "operator",
                "or", "or_eq", "private", "protected", "public", "reinterpret_cast", "requires", "static_assert",
                "static_cast", "template", "this", "thread_local", "throw", "true", "try", "typeid", "typename",
                "using", "virtual", "wchar_t", "xor", "xor_eq", "override", "final",
            });
        }
    }
}
