// Stand-in for the maker's MitaVo UI toolkit: the MitaVo.Extensions namespace (the parts import
// it but call none of its extension methods).
namespace MitaVo.Extensions
{
    public static class ToolkitExtensions
    {
    }
}
