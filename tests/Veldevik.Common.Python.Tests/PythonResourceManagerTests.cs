using System.Globalization;
using System.IO;
using Veldevik.Common.Python;
using Xunit;

namespace Veldevik.Common.Python.Tests
{
    public class PythonResourceManagerTests
    {
        private static void WriteResx(string path, string text) => File.WriteAllText(path,
            "<root><resheader name=\"resmimetype\"><value>text/microsoft-resx</value></resheader>" +
            "<data name=\"label1.Text\" xml:space=\"preserve\"><value>" + text + "</value></data></root>");

        [Fact]
        public void ReadsFormResxAndCultureResxBesideScript()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string script = Path.Combine(dir, "Form1.py");
            File.WriteAllText(script, "");
            WriteResx(Path.Combine(dir, "Form1.resx"), "Hello");
            WriteResx(Path.Combine(dir, "Form1.de-DE.resx"), "Hallo");

            var manager = new PythonResourceManager("Form1_Designer", new ScriptContext(new[] { "other.py", script }));
            Assert.Equal("Hello", manager.GetObject("label1.Text"));
            Assert.Null(manager.GetObject("label2.Text"));
            Assert.Equal("Hallo", manager.GetResourceSet(new CultureInfo("de-DE"), true, true).GetString("label1.Text"));
            Assert.Null(manager.GetResourceSet(new CultureInfo("fr-FR"), true, true));
            Directory.Delete(dir, true);
        }
    }
}
