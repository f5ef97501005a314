using System;
using System.IO;
using Veldevik.FormDesigner.WinForms;
using Xunit;

namespace Veldevik.FormDesigner.Languages.Tests
{
    public class NewFormFilesTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "fd-new-" + Guid.NewGuid().ToString("N"));

        public NewFormFilesTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void CreatesTypeScriptAndPythonFormFilesThroughTheGenerators()
        {
            var ts = Create("NewForm.ts", FormFilesUtility.CreateFormFilesOptions.TypeScript);
            Assert.Contains("class NewForm_Designer extends System.Windows.Forms.Form {", ts.Designer);
            Assert.Contains("        protected InitializeComponent(): void {", ts.Designer);
            Assert.Contains("class NewForm extends NewForm_Designer {", ts.User);

            var py = Create("NewForm.py", FormFilesUtility.CreateFormFilesOptions.Python);
            Assert.Contains("class NewForm_Designer(System.Windows.Forms.Form):", py.Designer);
            Assert.Contains("    def InitializeComponent(self):", py.Designer);
            Assert.Contains("class NewForm(NewForm_Designer):", py.User);
        }

        private (string User, string Designer) Create(string fileName, FormFilesUtility.CreateFormFilesOptions options)
        {
            var code = Path.Combine(folder, fileName);
            var source = new FormDesignerDataSource(code, "App", "NewForm", new DesignerAssemblyResources[0]);
            FormFilesUtility.CreateFormFiles(source, options);
            return (File.ReadAllText(code), File.ReadAllText(source.DesignerFileName));
        }
    }
}
