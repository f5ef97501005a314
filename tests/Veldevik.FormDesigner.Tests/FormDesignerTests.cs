using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using Veldevik.FormDesigner.WinForms;
using Veldevik.FormDesigner.WinForms.PropertyGrid;
using Xunit;

namespace Veldevik.FormDesigner.Tests
{
    public class FormDesignerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "fd-tests-" + Guid.NewGuid().ToString("N"));

        public FormDesignerTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void FormDesignerControlRefusesWithoutLicence()
        {
            Environment.SetEnvironmentVariable("VELDEVIK_STUDIO_LICENSE_DIRECTORY", folder);
            try
            {
                var e = Assert.Throws<LicenseException>(() => new FormDesignerControl());
                Assert.Contains("No license was found", e.Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("VELDEVIK_STUDIO_LICENSE_DIRECTORY", null);
            }
        }

        [Fact]
        public void ToolboxSavesAndLoadsItsCategoriesAsXml()
        {
            var stream = new MemoryStream();
            using (var toolbox = new ToolboxControl())
            {
                toolbox.AddCategory("Mine");
                toolbox.AddItemForType("Mine", typeof(Button), "OK button");
                toolbox.AddItemForType("Mine", typeof(Label));
                toolbox.AddCategory("Empty");
                toolbox.Save(stream);
            }

            using (var toolbox = new ToolboxControl())
            {
                toolbox.AddCategory("Old");
                stream.Position = 0;
                toolbox.Load(stream);

                Assert.Equal(new[] { "Mine", "Empty" }, toolbox.CategoryNames.Cast<string>());
                var items = toolbox.GetToolsFromCategory("Mine").Cast<System.Drawing.Design.ToolboxItem>().ToArray();
                Assert.Equal(new[] { "OK button", "Label" }, items.Select(x => x.DisplayName));
                Assert.Equal(typeof(Button).FullName, items[0].TypeName);

                // A type that resolves neither by name nor by file fails the whole load and keeps the toolbox.
                var xml = new StreamReader(new MemoryStream(stream.ToArray())).ReadToEnd().Replace("System.Windows.Forms.Label", "No.Such.Type");
                Assert.Throws<Exception>(() => toolbox.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml))));
                Assert.Equal(2, toolbox.CategoryNames.Count);
            }
        }

        [Fact]
        public void ToolboxRefusesADuplicateCategoryNameAndShowsEmptyCategoriesOnceSearchIsCleared()
        {
            using (var toolbox = new ToolboxControl())
            {
                toolbox.AddCategory("Mine");
                toolbox.AddItemForType("Mine", typeof(Label));
                toolbox.AddCategory("Empty");

                Assert.Throws<ArgumentException>(() => toolbox.RenameCategory("Empty", "Mine"));
                Assert.Equal("Label", toolbox.GetToolsFromCategory("Mine").Cast<System.Drawing.Design.ToolboxItem>().Single().DisplayName);

                toolbox.SearchFilter = "Button";
                toolbox.SearchFilter = "";
                Func<Control, System.Collections.Generic.IEnumerable<Control>> all = null;
                all = c => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(all(x)));
                Assert.All(all(toolbox).OfType<Veldevik.FormDesigner.WinForms.Toolbox.ToolboxCategoryHeaderButton>(), x => Assert.True(x.Visible));
            }
        }

        [Fact]
        public void UndoEngineRecordsChangesAfterLoadAndUndoesThem()
        {
            // The services as FormDesignerHostContext registers them, on a surface designing a form.
            var services = new ServiceContainer();
            using (var manager = new DesignSurfaceManager(services))
            {
                var surface = manager.CreateDesignSurface();
                var host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
                var changes = 0;
                var undo = new UndoEngineService(host, () => changes++);
                services.AddService(typeof(UndoEngine), undo);
                services.AddService(typeof(IUndoEngine), undo);
                services.AddService(typeof(ComponentSerializationService), new CodeDomComponentSerializationService(services));
                surface.BeginLoad(typeof(Form));

                Action<string> addButton = name =>
                {
                    using (var transaction = host.CreateTransaction("Add " + name))
                    {
                        ((Form)host.RootComponent).Controls.Add((Button)host.CreateComponent(typeof(Button), name));
                        transaction.Commit();
                    }
                };

                // Loading the form recorded nothing; the added button is one unit.
                Assert.False(undo.CanUndo);
                addButton("button1");
                Assert.True(undo.CanUndo);
                undo.Undo();
                Assert.Null(host.Container.Components["button1"]);
                Assert.True(undo.CanRedo);

                // A new change drops what could be redone. (Redo itself undoes the unit again; Mono's
                // CodeDomComponentSerializationService does not re-create a removed component.)
                addButton("button2");
                Assert.False(undo.CanRedo);
                Assert.True(undo.CanUndo);
                Assert.Equal(3, changes);
            }
        }

        [Fact]
        public void PropertyGridFiltersByPreFilterBlacklistAndWordStart()
        {
            using (var grid = new PropertyGridControl())
            {
                var tab = grid.PropertyGrid.SelectedTab;
                Func<string[]> shown = () => tab.GetProperties(new Button()).Cast<PropertyDescriptor>().Select(x => x.Name).ToArray();

                grid.Controls.OfType<TextBox>().Single().Text = "col";
                Assert.Contains("BackColor", shown());
                Assert.Contains("ForeColor", shown());
                Assert.DoesNotContain("Text", shown());

                grid.Controls.OfType<TextBox>().Single().Text = "ack";
                Assert.DoesNotContain("BackColor", shown());

                grid.Controls.OfType<TextBox>().Single().Text = "";
                grid.PropertyBlacklist.Add("Text");
                grid.PreFilterProperties += (o, e) => e.IsExcluded = e.Property.Name == "Name";
                var all = shown();
                Assert.Contains("Size", all);
                Assert.DoesNotContain("Text", all);
                Assert.DoesNotContain("Name", all);
            }
        }

        [Fact]
        public void ResourceServiceReadsCultureResxAndFallsBackToInvariant()
        {
            var code = Path.Combine(folder, "Form1.cs");
            File.WriteAllText(code, "partial class Form1 : System.Windows.Forms.Form { }");
            WriteResx(Path.Combine(folder, "Form1.resx"), "Hello");
            WriteResx(Path.Combine(folder, "Form1.de.resx"), "Hallo");
            var source = new FormDesignerDataSource(code, assemblyResources: new DesignerAssemblyResources[0]);
            var added = source.GetResourceFileName(new CultureInfo("fr"));
            string raised = null;
            source.ResourceCultureAdded += (o, e) => raised = e.ResourceFileName;

            using (var service = new ResourceService(new ServiceContainer(), source.OpenResourceStream))
            {
                Assert.Equal("Hallo", Read(service.GetResourceReader(new CultureInfo("de"))));
                Assert.Equal("Hello", Read(service.GetResourceReader(new CultureInfo("fr"))));
                Assert.Null(raised);

                var writer = service.GetResourceWriter(new CultureInfo("fr"));
                writer.AddResource("button1.Text", "Bonjour");
                writer.Close();
                Assert.Equal(added, raised);
                Assert.Equal("Bonjour", Read(service.GetResourceReader(new CultureInfo("fr"))));
            }
        }

        [Fact]
        public void NameCreationSkipsANameThatAComponentOfAnotherTypeCarries()
        {
            using (var container = new Container())
            {
                container.Add(new TextBox(), "Button1");
                Assert.Equal("Button2", new NameCreationService().CreateName(container, typeof(Button)));
            }
        }

        [Fact]
        public void XmlSerializationReadsOnlyTheTypesItWrites()
        {
            // A hashtable as the serializer writes it, the value's type named by assembly and full name.
            Func<string, string, string, object> paste = (assembly, type, value) => XmlSerialization.DeserializeDataObject(new TypeResolutionService(null), new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
                "<XmlSerialization.HashTableXmlExtender xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://schemas.datacontract.org/2004/07/Veldevik.FormDesigner\" xmlns:c=\"http://schemas.datacontract.org/2004/07/System.CodeDom\" xmlns:s=\"http://schemas.datacontract.org/2004/07/System\">" +
                "<Items><XmlSerialization.XmlDictionaryItem><Key xmlns:a=\"mscorlib\" i:type=\"a:System_2E_String\">k</Key>" +
                $"<Value xmlns:a=\"{assembly}\" i:type=\"a:{type}\">{value}</Value></XmlSerialization.XmlDictionaryItem></Items>" +
                "<SerializedTypeName>System.Collections.Hashtable</SerializedTypeName></XmlSerialization.HashTableXmlExtender>")));

            var code = (System.CodeDom.CodeSnippetExpression)((Hashtable)paste("System", "System_2E_CodeDom_2E_CodeSnippetExpression",
                "<c:_userData i:nil=\"true\"/><c:_value>x</c:_value>"))["k"];
            Assert.Equal("x", code.Value);
            Assert.Null(paste("mscorlib", "System_2E_Version", "<s:_Build>-1</s:_Build><s:_Major>1</s:_Major><s:_Minor>2</s:_Minor><s:_Revision>-1</s:_Revision>"));
        }

        private static string Read(IResourceReader reader) =>
            (string)reader.Cast<DictionaryEntry>().Single(x => (string)x.Key == "button1.Text").Value;

        private static void WriteResx(string fileName, string text)
        {
            using (var writer = new ResXResourceWriter(fileName))
                writer.AddResource("button1.Text", text);
        }
    }
}
