using Veldevik.ExtensibilityStudio.Deployment.Utilities;
using Xunit;

namespace Veldevik.ExtensibilityStudio.Deployment.Tests
{
    public class TextOpsTests
    {
        [Fact]
        public void FindAllElements_ElementClosedOnItsOwnLineIsOneLineLong()
        {
            var lines = new[]
            {
                "<Project>",
                "  <Reference Include=\"A\"><HintPath>a.dll</HintPath></Reference>",
                "  <Reference Include=\"B\">",
                "    <HintPath>b.dll</HintPath>",
                "  </Reference>",
                "</Project>",
            };

            var elements = TextOps.FindAllElements(lines, "Reference");

            Assert.Equal(new[] { (1, 1), (2, 3) }, System.Array.ConvertAll(elements, e => (e.Start, e.Count)));
            Assert.Equal("a.dll", TextOps.GetAttributeOrSublementValue(lines, elements[0], "HintPath"));
            Assert.Equal("b.dll", TextOps.GetAttributeOrSublementValue(lines, elements[1], "HintPath"));
        }
    }
}
