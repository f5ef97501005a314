using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace DemoExplorer.Tests
{
    public class SampleDataLoaderTests
    {
        static readonly SampleDataLoader.LoaderConfiguration Configuration = new SampleDataLoader.LoaderConfiguration("demos", "data");

        static SampleData Load(string xml) =>
            SampleDataLoader.LoadSampleData(new MemoryStream(Encoding.UTF8.GetBytes(xml)), Configuration);

        [Fact]
        public void ShippedCatalogueListsAnItemPerExampleHost()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "045_DemoExplorer", "Samples.xml");
            SampleData data;
            using (var stream = File.OpenRead(path))
                data = SampleDataLoader.LoadSampleData(stream, Configuration);
            Assert.NotEmpty(data.Pages);
            var item = data.Pages[0].Items[0];
            Assert.Equal("Console", data.Pages[0].Name);
            Assert.Equal(Path.Combine("data", "Console", "ConsoleExample.exe"), item.ExecutablePath);
            Assert.Equal(Path.Combine("demos", @"examples\Console"), item.SamplePath);
        }

        [Fact]
        public void LoaderBuildsNestedPagesAndRedirectsLspAndDapExecutables()
        {
            var data = Load(@"<Configuration><Pages><Page name='A' pageFirst='true'>
                <Page name='B' />
                <Items>
                  <Item path='p' solution='Lsp\s.sln'><Name>N</Name><Executable>E</Executable></Item>
                  <Item path='q' solution='Dap\s.sln'><Executable>F</Executable></Item>
                  <Item solution='x.sln' />
                </Items></Page></Pages></Configuration>");
            var page = data.Pages.Single();
            Assert.True(page.PagesFirst);
            Assert.Equal("B", page.Pages.Single().Name);
            Assert.Equal(2, page.Items.Length);
            Assert.Equal(Path.Combine("data", "Lsp", "E.exe"), page.Items[0].ExecutablePath);
            Assert.Equal(Path.Combine("data", "Lsp", "F.exe"), page.Items[1].ExecutablePath);
            Assert.Equal(Path.Combine("demos", "p") + @"\N.csproj", page.Items[0].ProjectPath);
        }

        [Fact]
        public void CatalogueWithoutPagesIsAFormatError()
        {
            Assert.Throws<FormatException>(() => Load("<Configuration />"));
            Assert.Throws<FormatException>(() => Load("<Other><Pages /></Other>"));
        }

        [Fact]
        public void CutOffOrMissingCatalogueShowsItsReasonInTheWindow()
        {
            var cutOff = Path.GetTempFileName();
            File.WriteAllText(cutOff, "<Configuration><Pages><Page name='A'>");
            foreach (var path in new[] { cutOff, cutOff + ".missing" })
                using (var form = new MainForm(path, Configuration))
                    Assert.StartsWith("The catalogue " + path + " could not be loaded: ", form.Controls.OfType<TextBox>().Single().Text);
            File.Delete(cutOff);
        }
    }
}
