using System;
using System.CodeDom;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Veldevik.FormDesigner.WinForms;
using Xunit;

namespace Veldevik.FormDesigner.Tests
{
    public class FormLoadingTests : IDisposable
    {
        private const string UserCode = @"using System;
using System.Windows.Forms;

namespace Demo
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
        }
    }
}
";

        private const string DesignerCode = @"namespace Demo
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.button1.Location = new System.Drawing.Point(12, 12);
            this.button1.Name = ""button1"";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.Text = ""OK"";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Controls.Add(this.button1);
            this.Name = ""Form1"";
            this.Text = ""Demo form"";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button button1;
    }
}
";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "fd-load-" + Guid.NewGuid().ToString("N"));

        public FormLoadingTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void LoadsCSharpFormToComponentsAndEventBindings()
        {
            var source = WriteForm();
            using (var designer = new Designer(source))
            {
                var form = Assert.IsType<Form>(designer.Host.RootComponent);
                Assert.Equal("Demo form", form.Text);
                var button = Assert.IsType<Button>(designer.Host.Container.Components["button1"]);
                Assert.Equal("OK", button.Text);
                Assert.Same(form, button.Parent);
                var click = TypeDescriptor.GetEvents(button)["Click"];
                var events = (IEventBindingService)designer.Services.GetService(typeof(IEventBindingService));
                Assert.Equal("button1_Click", events.GetEventProperty(click).GetValue(button));
            }
        }

        [Fact]
        public void SavesChangedPropertyToDesignerCodeAndBindsNewHandlerInUserCode()
        {
            var source = WriteForm();
            using (var designer = new Designer(source))
            {
                var button = (Button)designer.Host.Container.Components["button1"];
                using (var transaction = designer.Host.CreateTransaction("Change text"))
                {
                    TypeDescriptor.GetProperties(button)["Text"].SetValue(button, "Cancel");
                    transaction.Commit();
                }

                var events = (IEventBindingService)designer.Services.GetService(typeof(IEventBindingService));
                var doubleClick = TypeDescriptor.GetEvents(button)["DoubleClick"];
                var handler = events.CreateUniqueMethodName(button, doubleClick);
                events.GetEventProperty(doubleClick).SetValue(button, handler);
                Assert.Contains(handler, events.GetCompatibleMethods(doubleClick).Cast<string>());
                designer.Loader.Save();
            }

            var designerCode = File.ReadAllText(source.DesignerFileName);
            Assert.Contains("this.button1.Text = \"Cancel\";", designerCode);
            Assert.DoesNotContain("\"OK\"", designerCode);
            Assert.Contains("this.button1.Click += new System.EventHandler(this.button1_Click);", designerCode);
            Assert.Contains("this.button1.DoubleClick += new System.EventHandler(this.button1_DoubleClick);", designerCode);
            Assert.Contains("private void button1_DoubleClick(object sender, System.EventArgs e)", File.ReadAllText(source.UserCodeFileName));

            // The saved designer code loads again.
            using (var designer = new Designer(WriteForm(keepDesignerCode: true)))
                Assert.Equal("Cancel", ((Button)designer.Host.Container.Components["button1"]).Text);
        }

        [Fact]
        public void NewHandlerKeepsTheUserCodeLineBreaks()
        {
            // User code with LF line breaks and a final line break, as on Linux.
            var source = WriteForm();
            var userCode = UserCode.Replace("\r\n", "\n");
            File.WriteAllText(source.UserCodeFileName, userCode);
            using (var designer = new Designer(source))
            {
                var button = (Button)designer.Host.Container.Components["button1"];
                var events = (IEventBindingService)designer.Services.GetService(typeof(IEventBindingService));
                var doubleClick = TypeDescriptor.GetEvents(button)["DoubleClick"];
                events.GetEventProperty(doubleClick).SetValue(button, events.CreateUniqueMethodName(button, doubleClick));
            }

            // The handler goes before the class's closing brace; the lines around it stay as they were.
            var saved = File.ReadAllText(source.UserCodeFileName);
            Assert.Contains("private void button1_DoubleClick(", saved);
            Assert.StartsWith(userCode.Substring(0, userCode.LastIndexOf("    }\n}")), saved);
            Assert.EndsWith("    }\n}\n", saved);
        }

        [Fact]
        public void TypeResolutionFindsArrayTypesAndReferencedTypesWhenAskedToThrow()
        {
            using (var designer = new Designer(WriteForm()))
            {
                var types = (ITypeResolutionService)designer.Services.GetService(typeof(ITypeResolutionService));
                Assert.Equal(typeof(string[]), types.GetType("System.String[]"));
                Assert.Equal(typeof(Button[]), types.GetType("System.Windows.Forms.Button[]"));
                Assert.Equal(typeof(Button), types.GetType("System.Windows.Forms.Button", true));
                Assert.ThrowsAny<Exception>(() => types.GetType("Demo.NoSuchType", true));
            }
        }

        [Fact]
        public void EditorDataSourceKeepsChangesInTextSourcesUntilSaved()
        {
            var code = WriteForm().UserCodeFileName;
            var source = new EditorFormDesignerDataSource(code, FormDesignerTextSource.FromFile, new DesignerAssemblyResources[0]);
            using (var designer = new Designer(source))
            {
                var button = (Button)designer.Host.Container.Components["button1"];
                TypeDescriptor.GetProperties(button)["Text"].SetValue(button, "Apply");
                designer.Loader.Save();
            }

            Assert.True(source.IsModified);
            Assert.Contains("\"Apply\"", source.DesignerTextSource.Text);
            Assert.Contains("\"OK\"", File.ReadAllText(source.DesignerFileName));
            source.Save();
            Assert.False(source.IsModified);
            Assert.Contains("\"Apply\"", File.ReadAllText(source.DesignerFileName));
        }

        [Fact]
        public void SmartDiffSaveRewritesOnlyTheChangedDesignerCode()
        {
            var code = WriteForm().UserCodeFileName;
            var text = new RecordingTextSource();
            var source = new EditorFormDesignerDataSource(code, name => name.EndsWith(".Designer.cs") ? text : FormDesignerTextSource.FromFile(name), new DesignerAssemblyResources[0]);
            text.Text = File.ReadAllText(source.DesignerFileName);
            var generated = new StringBuilder();
            using (var designer = new Designer(source))
            {
                var button = (Button)designer.Host.Container.Components["button1"];
                TypeDescriptor.GetProperties(button)["Text"].SetValue(button, "Apply");
                // As FormDesignerHostContext saves when the control asks for a smart diff.
                LanguageServices.SaveDifferencesInCode(FormFilesUtility.DetectLanguageFromFileName(source.DesignerFileName), source, designer.Loader, new DesignerStub());
                designer.Loader.Save(generated);
            }

            // The designer text becomes the generated code (its trailing line break aside) through replacements of the
            // differing regions only; unchanged statements stay in place.
            Assert.Equal(generated.ToString().Replace("\r\n", "\n").TrimEnd(), text.Text.Replace("\r\n", "\n"));
            Assert.True(text.Replaced.Length > 1);
            Assert.DoesNotContain(text.Replaced, x => x.NewText.Contains("namespace Demo") || x.NewText.Contains("this.button1 = new"));
            Assert.True(source.IsModified);
        }

        [Fact]
        public void LoadsAndSavesVisualBasicFormWithHandlesClause()
        {
            var code = Path.Combine(folder, "Form2.vb");
            // Helper's parameter has no As clause (legal with Option Strict Off); it is no handler for Click.
            File.WriteAllText(code, "Public Class Form2\r\n    Private Sub Button1_Click(sender As Object, e As System.EventArgs) Handles Button1.Click\r\n    End Sub\r\n    Private Sub Helper(value)\r\n    End Sub\r\nEnd Class\r\n");
            File.WriteAllText(Path.Combine(folder, "Form2.Designer.vb"), @"
Partial Class Form2
    Inherits System.Windows.Forms.Form

    Private Sub InitializeComponent()
        Me.Button1 = New System.Windows.Forms.Button()
        Me.SuspendLayout()
        Me.Button1.Location = New System.Drawing.Point(12, 12)
        Me.Button1.Name = ""Button1""
        Me.Button1.Text = ""Go""
        Me.Controls.Add(Me.Button1)
        Me.Name = ""Form2""
        Me.Text = ""VB form""
        Me.ResumeLayout(False)
    End Sub

    Friend WithEvents Button1 As System.Windows.Forms.Button
End Class
");
            using (var designer = new Designer(new FormDesignerDataSource(code, assemblyResources: new DesignerAssemblyResources[0])))
            {
                Assert.Equal("VB form", ((Form)designer.Host.RootComponent).Text);
                var button = (Button)designer.Host.Container.Components["Button1"];
                Assert.Equal("Go", button.Text);
                var events = (IEventBindingService)designer.Services.GetService(typeof(IEventBindingService));
                Assert.Equal("Button1_Click", events.GetEventProperty(TypeDescriptor.GetEvents(button)["Click"]).GetValue(button));
                Assert.Equal(new[] { "Button1_Click" }, events.GetCompatibleMethods(TypeDescriptor.GetEvents(button)["Click"]).Cast<string>());
                TypeDescriptor.GetProperties(button)["Text"].SetValue(button, "Stop");
                designer.Loader.Save();
            }

            Assert.Contains("Me.Button1.Text = \"Stop\"", File.ReadAllText(Path.Combine(folder, "Form2.Designer.vb")));
            using (var designer = new Designer(new FormDesignerDataSource(code, assemblyResources: new DesignerAssemblyResources[0])))
                Assert.Equal("Stop", ((Button)designer.Host.Container.Components["Button1"]).Text);
        }

        [Fact]
        public void VisualBasicGetTypeBecomesATypeOfExpression()
        {
            var statements = ParseVisualBasicInitializeComponent("Dim resources As System.ComponentModel.ComponentResourceManager = New System.ComponentModel.ComponentResourceManager(GetType(Form3))");
            var create = (CodeObjectCreateExpression)((CodeVariableDeclarationStatement)statements[0]).InitExpression;
            Assert.Equal("Form3", Assert.IsType<CodeTypeOfExpression>(create.Parameters[0]).Type.BaseType);
        }

        [Fact]
        public void VisualBasicPredefinedTypeBecomesItsClrType()
        {
            var statements = ParseVisualBasicInitializeComponent("Me.Button1.Tag = New Integer(1) {}");
            var create = (CodeArrayCreateExpression)((CodeAssignStatement)statements[0]).Right;
            Assert.Equal(typeof(int).FullName, create.CreateType.BaseType);
        }

        [Fact]
        public void VisualBasicIfBlockKeepsItsAssignment()
        {
            var statements = ParseVisualBasicInitializeComponent("If Me.Button1 IsNot Nothing Then\r\nMe.Button1.Text = Me.Button1.Name.Trim()\r\nEnd If");
            var inner = ((CodeConditionStatement)statements[0]).TrueStatements.Cast<CodeStatement>();
            Assert.IsType<CodeMethodInvokeExpression>(Assert.IsType<CodeAssignStatement>(Assert.Single(inner)).Right);
        }

        [Fact]
        public void VisualBasicElseIfNestsWithTheElseInItsFalseBranch()
        {
            var statements = ParseVisualBasicInitializeComponent("If Me.Button1 Is Nothing Then\r\nMe.SuspendLayout()\r\nElseIf Me.Button1.Visible Then\r\nMe.ResumeLayout()\r\nElse\r\nMe.PerformLayout()\r\nEnd If");
            var elseIf = Assert.IsType<CodeConditionStatement>(Assert.Single(((CodeConditionStatement)statements[0]).FalseStatements.Cast<CodeStatement>()));
            var call = (CodeMethodInvokeExpression)((CodeExpressionStatement)Assert.Single(elseIf.FalseStatements.Cast<CodeStatement>())).Expression;
            Assert.Equal("PerformLayout", call.Method.MethodName);
        }

        [Fact]
        public void LoadsDesignerCodeWithUninitializedLocalElseBranchAndSizedArray()
        {
            // Statements a user may write into InitializeComponent: a local declared without a value, an if with an else
            // and an array created by its size.
            var source = WriteForm();
            File.WriteAllText(source.DesignerFileName, DesignerCode.Replace("this.SuspendLayout();",
                "System.Windows.Forms.ToolTip tip; if (this.components != null) { this.button1.Hide(); } else { this.button1.Show(); } this.SuspendLayout();")
                .Replace("this.button1.Text = \"OK\";", "this.button1.Text = \"OK\"; this.button1.Tag = new string[2];"));
            using (var designer = new Designer(source))
            {
                var button = (Button)designer.Host.Container.Components["button1"];
                Assert.Equal("OK", button.Text);
                Assert.IsType<string[]>(button.Tag);
            }
        }

        [Fact]
        public void UnsupportedExpressionStopsTheLoad()
        {
            // The C# parser takes the expressions the serializer writes; a comparison is not one of them.
            var source = WriteForm();
            File.WriteAllText(source.DesignerFileName, DesignerCode.Replace("this.SuspendLayout();", "this.SuspendLayout(); this.button1.Enabled = 2 >= 3;"));
            var error = Assert.ThrowsAny<Xunit.Sdk.XunitException>(() => new Designer(source));
            Assert.Contains("CSharpParser.ProcessExpression", error.Message);
        }

        [Fact]
        public void CreatesNewFormFilesThatLoad()
        {
            var code = Path.Combine(folder, "NewForm.cs");
            var source = new FormDesignerDataSource(code, "App", "NewForm", new DesignerAssemblyResources[0]);
            Assert.Equal("App.NewForm", source.DesignedClassFullName);
            FormFilesUtility.CreateFormFiles(source);
            Assert.True(FormFilesUtility.CheckIfFormFilesExist(code));
            Assert.DoesNotContain("<auto-generated>", File.ReadAllText(code));

            using (var designer = new Designer(new FormDesignerDataSource(code, assemblyResources: new DesignerAssemblyResources[0])))
                Assert.IsAssignableFrom<Form>(designer.Host.RootComponent);
        }

        [Fact]
        public void FormRunnerBuildsTheFormIntoAnExecutable()
        {
            var exe = CompileForm("RunForm.cs", DesignerReferencedAssemblies.DefaultForCSharp);
            var assembly = System.Reflection.Assembly.Load(File.ReadAllBytes(exe));
            Assert.True(typeof(Form).IsAssignableFrom(assembly.GetType("App.RunForm")));
            Assert.NotNull(assembly.EntryPoint);
        }

        [Fact]
        public void FormRunnerBuildsAVisualBasicFormWithTheDefaultReferences()
        {
            // No referenced assemblies given: the VB defaults are used for compiling and for copying.
            CompileForm("RunFormVB.vb", null);
        }

        [Fact]
        public void VisualBasicPatchMakesOnlyFriendKeywordsPublic()
        {
            // As for a Resources.Designer.vb compiled into the resources assembly.
            var vb = FormFilesUtility.DetectLanguageFromFileName("Resources.Designer.vb");
            Assert.Equal("Public Module R\r\n    Public Const Note = \"Friend of mine\" ' Friend here\r\n    Dim BestFriend As Integer\r\nEnd Module",
                LanguageServices.PatchSourceCode(vb, "Friend Module R\r\n    Friend Const Note = \"Friend of mine\" ' Friend here\r\n    Dim BestFriend As Integer\r\nEnd Module"));
        }

        [Fact]
        public void FormRunnerStartsTheBuiltFormUnderMono()
        {
            var code = Path.Combine(folder, "RunForm" + Guid.NewGuid().ToString("N") + ".cs");
            var source = new FormDesignerDataSource(code, "App", "RunForm", new DesignerAssemblyResources[0]);
            FormFilesUtility.CreateFormFiles(source, new FormFilesUtility.CreateFormFilesOptions { GenerateMainMethod = true });
            var before = System.Diagnostics.Process.GetProcesses().Select(x => x.Id).ToList();

            Veldevik.FormDesigner.WinForms.Roslyn.FormRunner.RunDesignerForm(source, DesignerReferencedAssemblies.DefaultForCSharp);

            // The new process running testForm.exe (under Mono: "mono testForm.exe"), found by its command line.
            System.Diagnostics.Process form = null;
            for (var i = 0; form == null && i < 100; i++, System.Threading.Thread.Sleep(100))
                form = System.Diagnostics.Process.GetProcesses().FirstOrDefault(x => !before.Contains(x.Id) && CommandLine(x.Id).Contains("testForm.exe"));
            Assert.NotNull(form);
            try
            {
                System.Threading.Thread.Sleep(1000);
                Assert.False(form.HasExited);
            }
            finally
            {
                form.Kill();
                form.WaitForExit(5000);
                Directory.Delete(Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(code)), true);
            }
        }

        // Builds a new form with a Main method (class App.<file name>) into its own folder; returns the executable.
        private string CompileForm(string fileName, DesignerReferencedAssemblies references)
        {
            var className = Path.GetFileNameWithoutExtension(fileName);
            var source = new FormDesignerDataSource(Path.Combine(folder, fileName), "App", className, new DesignerAssemblyResources[0]);
            FormFilesUtility.CreateFormFiles(source, new FormFilesUtility.CreateFormFilesOptions { GenerateMainMethod = true });
            var target = Path.Combine(folder, "bin" + className);
            Directory.CreateDirectory(target);
            string shown = null;
            Veldevik.Common.MessageBoxHandler.Handler = (text, caption, buttons, icon) => { shown = text; return DialogResult.OK; };

            var exe = Veldevik.FormDesigner.WinForms.Roslyn.FormRunner.CompileDesignerForm(target, "testForm.exe", "winexe", source, references);

            exe = Path.Combine(target, exe);
            Assert.True(File.Exists(exe), shown + exe);
            return exe;
        }

        // Parses a VB form whose InitializeComponent holds the given statements; returns the method's CodeDOM statements.
        private CodeStatementCollection ParseVisualBasicInitializeComponent(string statements)
        {
            var code = Path.Combine(folder, "Form3.vb");
            File.WriteAllText(code, "Public Class Form3\r\nEnd Class\r\n");
            var designerCode = "Partial Class Form3\r\n    Inherits System.Windows.Forms.Form\r\n    Private Sub InitializeComponent()\r\n"
                + statements + "\r\n    End Sub\r\n    Friend WithEvents Button1 As System.Windows.Forms.Button\r\nEnd Class\r\n";
            var source = new FormDesignerDataSource(code, assemblyResources: new DesignerAssemblyResources[0]);
            var unit = LanguageServices.CreateParser(FormFilesUtility.DetectLanguageFromFileName(code), null, DesignerReferencedAssemblies.DefaultForVisualBasic,
                source.AssemblyResources, DesignerImportedNamespaces.DefaultForVisualBasic, source.DesignedComponentAssembly)
                .ParseCode(File.ReadAllText(code), designerCode, code, source.DesignerFileName);
            return unit.Namespaces.Cast<CodeNamespace>().SelectMany(x => x.Types.Cast<CodeTypeDeclaration>())
                .SelectMany(x => x.Members.OfType<CodeMemberMethod>()).Single(x => x.Name == "InitializeComponent").Statements;
        }

        private static string CommandLine(int processId)
        {
            try
            {
                return File.ReadAllText("/proc/" + processId + "/cmdline");
            }
            catch (SystemException)
            {
                // Gone meanwhile, or not readable.
                return string.Empty;
            }
        }

        private FormDesignerDataSource WriteForm(bool keepDesignerCode = false)
        {
            var code = Path.Combine(folder, "Form1.cs");
            if (!keepDesignerCode)
                File.WriteAllText(code, UserCode);
            if (!keepDesignerCode)
                File.WriteAllText(Path.Combine(folder, "Form1.Designer.cs"), DesignerCode);
            return new FormDesignerDataSource(code, assemblyResources: new DesignerAssemblyResources[0]);
        }

        private class RecordingTextSource : FormDesignerTextSource, IFormDesignerTextSource
        {
            public FormDesignerTextSourceOperations.TextReplacementOperation[] Replaced { get; private set; }

            void IFormDesignerTextSource.ReplaceText(FormDesignerTextSourceOperations.TextReplacementOperation[] operations)
            {
                Replaced = operations;
                ReplaceText(operations);
            }
        }

        /// <summary>The members of the (licensed) FormDesignerControl the smart-diff save reads.</summary>
        private class DesignerStub : IFormDesignerControl
        {
            public event EventHandler SelectionChanged { add { } remove { } }
            public event EventHandler DesignerHostChanged { add { } remove { } }
            public event EventHandler<ComponentEventArgs> ComponentAdded { add { } remove { } }
            public event EventHandler<ComponentEventArgs> ComponentRemoved { add { } remove { } }
            public event EventHandler<ComponentChangedEventArgs> ComponentChanged { add { } remove { } }
            public IDesignerHost DesignerHost => null;
            public IServiceContainer ServiceContainer => null;
            public IFormDesignerCommands DesignerCommands => null;
            public IFormDesignerDataSource Source { get; set; }
            public IToolboxControl ToolboxControl { get; set; }
            public IComponent PrimarySelection => null;
            public System.Collections.Generic.IEnumerable<IComponent> SelectedComponents { get; set; }
            public DesignerReferencedAssemblies ReferencedAssemblies { get; set; } = DesignerReferencedAssemblies.DefaultForCSharp;
            public DesignerImportedNamespaces ImportedNamespaces { get; set; } = DesignerImportedNamespaces.DefaultForVisualBasic;
            public System.Collections.Generic.IDictionary<string, object> UserData { get; } = new System.Collections.Generic.Dictionary<string, object>();
            public bool IsModified => false;
            public void Save() { }
            public void Reload() { }
        }

        /// <summary>
        /// The design surface with the services and the loader FormDesignerHostContext sets up for FormDesignerControl.
        /// </summary>
        private class Designer : IDisposable
        {
            private readonly DesignSurfaceManager manager;

            public Designer(IFormDesignerDataSource source)
            {
                Services = new ServiceContainer();
                manager = new DesignSurfaceManager(Services);
                Surface = manager.CreateDesignSurface();
                Host = (IDesignerHost)Surface.GetService(typeof(IDesignerHost));
                Services.AddService(typeof(IDesignerHost), Host);
                Services.AddService(typeof(INameCreationService), new NameCreationService());
                Services.AddService(typeof(IDesignerSerializationService), new DesignerSerializationService(Services));
                Services.RemoveService(typeof(DesignerOptionService));
                Services.AddService(typeof(DesignerOptionService), new ExtendedDesignerOptionService());
                Services.AddService(typeof(ComponentSerializationService), new CodeDomComponentSerializationService(Services));
                Services.AddService(typeof(IToolboxService), new Veldevik.FormDesigner.WinForms.ToolboxService(Host));
                Services.AddService(typeof(IMenuCommandService), new ExtendedMenuCommandService(Host, Services));
                Services.AddService(typeof(ITypeResolutionService), new TypeResolutionService(source.DesignedComponentAssembly));
                Services.AddService(typeof(IResourceService), new ResourceService(Services, source.OpenResourceStream));
                var undo = new UndoEngineService(Host, null);
                Services.AddService(typeof(UndoEngine), undo);
                Services.AddService(typeof(IUndoEngine), undo);
                var language = FormFilesUtility.DetectLanguageFromFileName(source.DesignerFileName);
                var events = LanguageServices.CreateEventBindingService(language, Services, source, e => true);
                Services.AddService(typeof(IEventBindingService), events);
                Host.RemoveService(typeof(IEventBindingService));
                Host.AddService(typeof(IEventBindingService), events);

                // A host gives a VB form the VB references (Microsoft.VisualBasic: the generator writes DesignerGenerated).
                var references = source.DesignerFileName.EndsWith(".vb") ? DesignerReferencedAssemblies.DefaultForVisualBasic : DesignerReferencedAssemblies.DefaultForCSharp;
                Loader = new FormDesignerLoader(Services, references, DesignerImportedNamespaces.DefaultForVisualBasic,
                    source.AssemblyResources, source.OpenUserCodeStreamForReading, (mode, culture) => source.OpenDesignerStream(mode), () => { },
                    source.UserCodeLanguage, source.UserCodeFileName, source.DesignerFileName, source.DesignedComponentAssembly);
                var errors = string.Empty;
                Surface.Loaded += (o, e) => errors = string.Join("\n", e.Errors.Cast<object>().Select(x => x is DesignerLoadingCompilerErrorsException c ? string.Join("\n", c.CompilerErrors) : x.ToString()));
                Surface.BeginLoad(Loader.Loader);
                Assert.True(Surface.IsLoaded, errors);

                // As FormDesignerHostContext reads it: the view throws when loading failed.
                View = (Control)Surface.View;
            }

            public ServiceContainer Services { get; }

            public DesignSurface Surface { get; }

            public IDesignerHost Host { get; }

            public FormDesignerLoader Loader { get; }

            public Control View { get; }

            public void Dispose() => manager.Dispose();
        }
    }
}
