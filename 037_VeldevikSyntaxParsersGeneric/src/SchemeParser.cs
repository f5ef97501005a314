using Veldevik.Syntax.Lexer;

namespace Veldevik.Syntax.Parsers.Generic
{
    /// <summary>
    /// Scheme parser.
    /// </summary>
    public class SchemeParser : Veldevik.Syntax.Lexer.Lexer
    {

        /// <summary>
        /// Initializes a new instance of <see cref="SchemeParser"/> class.
        /// </summary>
        public SchemeParser()
        {
            // Runs before any subclass constructor body. A subclass therefore first gets a cleared
            // scheme and then loads its own language into it. A plain SchemeParser keeps the empty
            // scheme.
            LoadScheme(string.Empty);
        }

        /// <summary>
        /// Gets or sets XmlScheme.
        /// </summary>
        public override string XmlScheme
        {
            // Only forwards to the base class. The override adds no behaviour of its own.
            get
            {
                return base.XmlScheme;
            }

            set
            {
                base.XmlScheme = value;
            }
        }

        /// <summary>
        /// Gets or sets Scheme.
        /// </summary>
        public override ILexScheme Scheme
        {
            // Only forwards to the base class. LoadScheme calls Clear on the value returned here.
            get
            {
                return base.Scheme;
            }

            set
            {
                base.Scheme = value;
            }
        }

        /// <summary>
        /// Loads scheme.
        /// <param name="name">The name of the scheme.</param>
        /// </summary>
        internal void LoadScheme(string name)
        {
            // The resource set is found by the full name of SchemeParser, not of the calling
            // subclass, so every derived parser reads from one shared resource set. A new
            // ResourceManager is built on each call; nothing is cached between instances.
            System.Resources.ResourceManager resman =
                new System.Resources.ResourceManager(
                    typeof(SchemeParser));
            // An empty name asks for no language and falls straight through to clearing the
            // scheme. The base constructor uses this to start every parser with an empty scheme.
            if (name != string.Empty)
            {
                // Resource keys take the form "language " plus the name, so LoadScheme("Cs") looks
                // up "language Cs". The lookup is case-sensitive by default, so the name passed
                // must match the resource key exactly.
                string schemeName = string.Format("language {0}", name);

                // GetObject returns null when no resource has this key.
                object xmlScheme = resman.GetObject(schemeName);
                // Only a string resource is taken as a scheme. A missing key or a resource of any
                // other type is handled the same way and leaves the scheme empty.
                if (xmlScheme != null && ((xmlScheme) is string))
                {
                    this.XmlScheme = (string)xmlScheme;
                    // Returning here skips the Clear below, so a scheme that loads is kept as
                    // loaded.
                    return;
                }
            }

            // Reached for an empty name, a missing resource or a non-string resource, so the
            // parser is left with no rules rather than with rules from an earlier load.
            Scheme.Clear();
        }
    }

    /// <summary>
    /// Defines assembler language parser.
    /// </summary>
    public class AssemblerParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblerParser"/> class.
        /// </summary>
        public AssemblerParser()
            : base()
        {
            // The argument must match the part of a resource key after "language ". If no such
            // string resource exists, this parser stays empty and no exception is raised here.
            LoadScheme("Assembler");
        }
    }

    /// <summary>
    /// Defines batch language parser.
    /// </summary>
    public class BatchParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BatchParser"/> class.
        /// </summary>
        public BatchParser()
            : base()
        {
            LoadScheme("Batch");
        }
    }

    /// <summary>
    /// Defines cobol language parser.
    /// </summary>
    public class CobolParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CobolParser"/> class.
        /// </summary>
        public CobolParser()
            : base()
        {
            LoadScheme("Cobol");
        }
    }

    /// <summary>
    /// Defines C language parser.
    /// </summary>
    public class C_SchemeParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="C_SchemeParser"/> class.
        /// </summary>
        public C_SchemeParser()
            : base()
        {
            // Looks up "language C". Like every subclass, this depends only on the resource key,
            // not on the class name.
            LoadScheme("C");
        }
    }

    /// <summary>
    /// Defines C# language parser.
    /// </summary>
    public class Cs_SchemeParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Cs_SchemeParser"/> class.
        /// </summary>
        public Cs_SchemeParser()
            : base()
        {
            // Looks up "language Cs".
            LoadScheme("Cs");
        }
    }

    /// <summary>
    /// Defines C++ language parser.
    /// </summary>
    public class CBuilderParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CBuilderParser"/> class.
        /// </summary>
        public CBuilderParser()
            : base()
        {
            LoadScheme("CBuilder");
        }
    }

    /// <summary>
    /// Defines Delphi language parser.
    /// </summary>
    public class DelphiParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DelphiParser"/> class.
        /// </summary>
        public DelphiParser()
            : base()
        {
            LoadScheme("Delphi");
        }
    }

    /// <summary>
    /// Defines Delphi dfm language parser.
    /// </summary>
    public class DfmParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DfmParser"/> class.
        /// </summary>
        public DfmParser()
            : base()
        {
            LoadScheme("Dfm");
        }
    }

    /// <summary>
    /// Defines html language parser.
    /// </summary>
    public class Html_SchemeParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Html_SchemeParser"/> class.
        /// </summary>
        public Html_SchemeParser()
            : base()
        {
            LoadScheme("Html");
        }
    }

    /// <summary>
    /// Defines scripts language parser.
    /// </summary>
    public class HtmlScriptsParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlScriptsParser"/> class.
        /// </summary>
        public HtmlScriptsParser()
            : base()
        {
            LoadScheme("HtmlScripts");
        }
    }

    /// <summary>
    /// Defines il language parser.
    /// </summary>
    public class IlParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IlParser"/> class.
        /// </summary>
        public IlParser()
            : base()
        {
            LoadScheme("Il");
        }
    }

    /// <summary>
    /// Defines ini language parser.
    /// </summary>
    public class IniParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IniParser"/> class.
        /// </summary>
        public IniParser()
            : base()
        {
            LoadScheme("Ini");
        }
    }

    /// <summary>
    /// Defines java language parser.
    /// </summary>
    public class Js_SchemeParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Js_SchemeParser"/> class.
        /// </summary>
        public Js_SchemeParser()
            : base()
        {
            // Looks up "language Js".
            LoadScheme("Js");
        }
    }

    /// <summary>
    /// Defines jscript language parser.
    /// </summary>
    public class JScriptParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JScriptParser"/> class.
        /// </summary>
        public JScriptParser()
            : base()
        {
            LoadScheme("JScript");
        }
    }

    /// <summary>
    /// Defines perl language parser.
    /// </summary>
    public class PerlParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PerlParser"/> class.
        /// </summary>
        public PerlParser()
            : base()
        {
            LoadScheme("Perl");
        }
    }

    /// <summary>
    /// Defines php language parser.
    /// </summary>
    public class PHPParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PHPParser"/> class.
        /// </summary>
        public PHPParser()
            : base()
        {
            LoadScheme("PHP");
        }
    }

    /// <summary>
    /// Defines python language parser.
    /// </summary>
    public class Python_SchemeParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Python_SchemeParser"/> class.
        /// </summary>
        public Python_SchemeParser()
            : base()
        {
            LoadScheme("Python");
        }
    }

    /// <summary>
    /// Defines sql language parser.
    /// </summary>
    public class Sql_SchemeParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Sql_SchemeParser"/> class.
        /// </summary>
        public Sql_SchemeParser()
            : base()
        {
            LoadScheme("Sql");
        }
    }

    /// <summary>
    /// Defines tcltk language parser.
    /// </summary>
    public class TclTkParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TclTkParser"/> class.
        /// </summary>
        public TclTkParser()
            : base()
        {
            LoadScheme("TclTk");
        }
    }

    /// <summary>
    /// Defines Unix shell language parser.
    /// </summary>
    public class UnixShellParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnixShellParser"/> class.
        /// </summary>
        public UnixShellParser()
            : base()
        {
            LoadScheme("UnixShell");
        }
    }

    /// <summary>
    /// Defines vb.Net language parser.
    /// </summary>
    public class VbNet_SchemeParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VbNet_SchemeParser"/> class.
        /// </summary>
        public VbNet_SchemeParser()
            : base()
        {
            LoadScheme("VbNet");
        }
    }

    /// <summary>
    /// Defines vbscript language parser.
    /// </summary>
    public class VbScript_SchemeParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VbScript_SchemeParser"/> class.
        /// </summary>
        public VbScript_SchemeParser()
            : base()
        {
            LoadScheme("VbScript");
        }
    }

    /// <summary>
    /// Defines vbscripts language parser.
    /// </summary>
    public class VbScripts_SchemeParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VbScripts_SchemeParser"/> class.
        /// </summary>
        public VbScripts_SchemeParser()
            : base()
        {
            LoadScheme("VbScripts");
        }
    }

    /// <summary>
    /// Defines xml language parser.
    /// </summary>
    public class Xml_SchemeParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Xml_SchemeParser"/> class.
        /// </summary>
        public Xml_SchemeParser()
            : base()
        {
            LoadScheme("Xml");
        }
    }

    /// <summary>
    /// Defines xml scripts language parser.
    /// </summary>
    public class XmlScripts_SchemeParser : SchemeParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlScripts_SchemeParser"/> class.
        /// </summary>
        public XmlScripts_SchemeParser()
            : base()
        {
            // Looks up "language XmlScripts". This key is separate from the "Xml" key used by
            // Xml_SchemeParser.
            LoadScheme("XmlScripts");
        }
    }
}
