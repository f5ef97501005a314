using System;
using System.Collections.Generic;
using System.IO;
using Veldevik.TsTypedefsGenerator.Core.Net4;
using Xunit;

namespace Veldevik.Common.TypeScript.Tests
{
    /// <summary>A documented .NET type whose XML documentation the tests read.</summary>
    public class Shelf<T>
    {
        public Shelf(int size) { }

        public void Fill(int[] values) { }

        public bool TryTake(out int count) { count = 0; return true; }

        public void Label(KeyValuePair<string, T> label) { }
    }

    public class XmlDocumentationProviderTests : IDisposable
    {
        private const string Prefix = "Veldevik.Common.TypeScript.Tests.Shelf`1";

        private readonly string file = Path.Combine(Path.GetTempPath(), "ts-doc-" + Guid.NewGuid().ToString("N") + ".xml");

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void FindsDocumentationOfConstructorsAndParametersAndKeepsTextWithColons()
        {
            File.WriteAllText(file,
                "<doc><members>" +
                "<member name=\"T:" + Prefix + "\"><summary>Note: sizes are in centimetres.</summary></member>" +
                "<member name=\"M:" + Prefix + ".#ctor(System.Int32)\"><summary>Makes a shelf.</summary><param name=\"size\">Width: one to ten.</param></member>" +
                "<member name=\"M:" + Prefix + ".Fill(System.Int32[])\"><summary>Fills the shelf.</summary></member>" +
                "<member name=\"M:" + Prefix + ".TryTake(System.Int32@)\"><summary>Takes the items.</summary></member>" +
                "<member name=\"M:" + Prefix + ".Label(System.Collections.Generic.KeyValuePair{System.String,`0})\"><summary>Labels the shelf.</summary></member>" +
                "</members></doc>");
            var provider = new XmlDocumentationProvider(file);
            var type = typeof(Shelf<>);

            Assert.Equal("Note: sizes are in centimetres.", provider.GetDocumentation(type));
            Assert.Equal("Makes a shelf.\r\n@param size Width: one to ten.\r\n", provider.GetDocumentation(type.GetConstructors()[0]));
            Assert.Equal("Fills the shelf.\r\n@param values\r\n", provider.GetDocumentation(type.GetMethod("Fill")));
            Assert.Equal("Takes the items.\r\n@param count\r\n@return \r\n", provider.GetDocumentation(type.GetMethod("TryTake")));
            Assert.Equal("Labels the shelf.\r\n@param label\r\n", provider.GetDocumentation(type.GetMethod("Label")));
        }
    }
}
