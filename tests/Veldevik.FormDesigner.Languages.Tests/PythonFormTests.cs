using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Veldevik.FormDesigner.WinForms;
using Xunit;

namespace Veldevik.FormDesigner.Languages.Tests
{
    public class PythonFormTests : IDisposable
    {
        private const string UserCode = "import System.Windows.Forms\r\n\r\nclass Form1(Form1_Designer):\r\n    def button1_Click(self, sender, e):\r\n        pass\r\n";

        private const string DesignerCode = "import System.Windows.Forms\r\nimport System.Drawing\r\n\r\n" +
            "class Form1_Designer(System.Windows.Forms.Form):\r\n" +
            "    def __init__(self):\r\n        self.InitializeComponent()\r\n\r\n" +
            "    def InitializeComponent(self):\r\n" +
            "        self.button1 = System.Windows.Forms.Button()\r\n" +
            "        self.SuspendLayout()\r\n" +
            "        self.button1.Location = System.Drawing.Point(12, 12)\r\n" +
            "        self.button1.Name = \"button1\"\r\n" +
            "        self.button1.Text = \"OK\"\r\n" +
            "        self.ClientSize = System.Drawing.Size(284, 261)\r\n" +
            "        self.Controls.Add(self.button1)\r\n" +
            "        self.Name = \"Form1\"\r\n" +
            "        self.Text = \"Demo form\"\r\n" +
            "        self.ResumeLayout(False)\r\n";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "fd-py-" + Guid.NewGuid().ToString("N"));

        public PythonFormTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void LoadsAndSavesPythonForm()
        {
            var source = Write(DesignerCode);
            using (var designer = new DesignerHost(source))
            {
                Assert.True(designer.Surface.IsLoaded, designer.Errors);
                var form = Assert.IsType<Form>(designer.Host.RootComponent);
                Assert.Equal("Demo form", form.Text);
                var button = Assert.IsType<Button>(designer.Host.Container.Components["button1"]);
                Assert.Equal("OK", button.Text);

                System.ComponentModel.TypeDescriptor.GetProperties(button)["Text"].SetValue(button, "Apply");
                var saved = new StringBuilder();
                designer.Loader.Save(saved);
                Assert.Contains("self.button1.Text = \"Apply\"", saved.ToString());
            }
        }

        [Fact]
        public void SyntaxErrorStopsTheLoadWithCompilerErrors()
        {
            // A def without its ':' ("Colon expected"; a class header without one is skipped to the next ':' without an error).
            using (var designer = new DesignerHost(Write(DesignerCode.Replace("InitializeComponent(self):", "InitializeComponent(self)"))))
            {
                Assert.False(designer.Surface.IsLoaded);
                Assert.Contains("Form1.Designer.py", designer.Errors);
                Assert.Contains("Colon expected", designer.Errors);
            }
        }

        [Fact]
        public void UnsupportedOperatorStopsTheLoad()
        {
            using (var designer = new DesignerHost(Write(DesignerCode.Replace("(284, 261)", "(284 // 2, 261)"))))
            {
                Assert.False(designer.Surface.IsLoaded);
                Assert.Contains("GetOperatorType", designer.Errors);
            }
        }

        private FormDesignerDataSource Write(string designerCode)
        {
            var code = Path.Combine(folder, "Form1.py");
            File.WriteAllText(code, UserCode);
            File.WriteAllText(Path.Combine(folder, "Form1.Designer.py"), designerCode);
            return new FormDesignerDataSource(code, assemblyResources: new DesignerAssemblyResources[0]);
        }
    }
}
