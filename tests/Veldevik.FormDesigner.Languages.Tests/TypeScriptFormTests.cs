using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Veldevik.FormDesigner.WinForms;
using Xunit;

namespace Veldevik.FormDesigner.Languages.Tests
{
    public class TypeScriptFormTests : IDisposable
    {
        private const string UserCode = @"/// <reference path=""clr.d.ts"" />
class Form1 extends Form1_Designer {
    private button1_Click(sender: any, e: System.EventArgs): void {
    }
}
";

        private const string DesignerCode = @"/// <reference path=""clr.d.ts"" />
class Form1_Designer extends System.Windows.Forms.Form {
    private button1: System.Windows.Forms.Button;

    constructor() {
        super();
        this.InitializeComponent();
    }

    private InitializeComponent(): void {
        this.button1 = new System.Windows.Forms.Button();
        this.SuspendLayout();
        this.button1.Location = new System.Drawing.Point(12, 12);
        this.button1.Name = ""button1"";
        this.button1.Text = ""OK"";
        this.ClientSize = new System.Drawing.Size(284, 261);
        this.Controls.Add(this.button1);
        this.Name = ""Form1"";
        this.Text = ""Demo form"";
        this.ResumeLayout(false);
    }
}
";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "fd-ts-" + Guid.NewGuid().ToString("N"));

        public TypeScriptFormTests()
        {
            Directory.CreateDirectory(folder);
            // As a host application configures its script project: the form's .NET types by their full names
            // (assemblies, not names: names resolve through the GAC on .NET Framework only, not under Mono).
            var project = Veldevik.Common.TypeScript.TypeScriptProject.DefaultProject;
            project.HostItemsConfiguration = project.HostItemsConfiguration.AddAssemblies("forms",
                new[] { typeof(Form).Assembly, typeof(System.Drawing.Point).Assembly, typeof(Uri).Assembly },
                Veldevik.Common.TypeScript.HostObjects.HostItemOptions.GlobalMembers);
        }

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void LoadsAndSavesTypeScriptForm()
        {
            var code = Path.Combine(folder, "Form1.ts");
            File.WriteAllText(code, UserCode);
            File.WriteAllText(Path.Combine(folder, "Form1.Designer.ts"), DesignerCode);
            var source = new FormDesignerDataSource(code, assemblyResources: new DesignerAssemblyResources[0]);
            using (var designer = new DesignerHost(source))
            {
                Assert.True(designer.Surface.IsLoaded, designer.Errors);
                var form = Assert.IsType<Form>(designer.Host.RootComponent);
                Assert.Equal("Demo form", form.Text);
                var button = Assert.IsType<Button>(designer.Host.Container.Components["button1"]);
                Assert.Equal("OK", button.Text);
                Assert.Same(form, button.Parent);

                System.ComponentModel.TypeDescriptor.GetProperties(button)["Text"].SetValue(button, "Apply");
                var saved = new StringBuilder();
                designer.Loader.Save(saved);
                Assert.Contains("this.button1.Text = \"Apply\";", saved.ToString());
                File.WriteAllText(source.DesignerFileName, saved.ToString());
            }

            using (var designer = new DesignerHost(new FormDesignerDataSource(code, assemblyResources: new DesignerAssemblyResources[0])))
            {
                Assert.True(designer.Surface.IsLoaded, designer.Errors);
                Assert.Equal("Apply", ((Button)designer.Host.Container.Components["button1"]).Text);
            }
        }

        [Fact]
        public void ReadsQuotedStringsAndFractionsAsWrittenUnderAnyCulture()
        {
            var code = Path.Combine(folder, "Form1.ts");
            File.WriteAllText(code, UserCode.Replace("sender: any", "sender"));
            File.WriteAllText(Path.Combine(folder, "Form1.Designer.ts"), DesignerCode
                .Replace("this.Text = \"Demo form\";", "this.Text = 'Demo form';\n        this.Opacity = 0.75;")
                .Replace("this.button1.Text = \"OK\";", "this.button1.Text = \"C:\\\\temp \\\"x\\\"\";"));
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                using (var designer = new DesignerHost(new FormDesignerDataSource(code, assemblyResources: new DesignerAssemblyResources[0])))
                {
                    Assert.True(designer.Surface.IsLoaded, designer.Errors);
                    var form = (Form)designer.Host.RootComponent;
                    Assert.Equal("Demo form", form.Text);
                    Assert.Equal(0.75, form.Opacity);
                    var button = (Button)designer.Host.Container.Components["button1"];
                    Assert.Equal("C:\\temp \"x\"", button.Text);
                    // A handler whose parameters carry no type annotation is offered for the event.
                    var events = (System.ComponentModel.Design.IEventBindingService)designer.Services.GetService(typeof(System.ComponentModel.Design.IEventBindingService));
                    Assert.Contains("button1_Click", events.GetCompatibleMethods(System.ComponentModel.TypeDescriptor.GetEvents(button)["Click"]).Cast<string>());
                    System.ComponentModel.TypeDescriptor.GetProperties(button)["Text"].SetValue(button, "D:\\new \"y\"");
                    designer.Loader.Save();
                }

                // The generated code reads back the same.
                using (var designer = new DesignerHost(new FormDesignerDataSource(code, assemblyResources: new DesignerAssemblyResources[0])))
                {
                    Assert.True(designer.Surface.IsLoaded, designer.Errors);
                    Assert.Equal(0.75, ((Form)designer.Host.RootComponent).Opacity);
                    Assert.Equal("D:\\new \"y\"", ((Button)designer.Host.Container.Components["button1"]).Text);
                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
