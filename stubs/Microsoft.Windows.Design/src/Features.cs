// Stand-in for Visual Studio's Microsoft.Windows.Design.Features (WPF designer extensibility, not on
// NuGet): 007 imports the namespace; the base of designer feature providers is all it holds here.
namespace Microsoft.Windows.Design.Features
{
    public abstract class FeatureProvider
    {
    }
}
