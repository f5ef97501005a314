// Stand-in for the maker's MitaVo.MauiUtils (MitaVo's MAUI bridge): helpers over the MAUI element tree.
using Microsoft.Maui.Controls;

namespace MitaVo
{
    public static class MauiUtils
    {
        /// <summary>The page holding the element, or null when it is on none.</summary>
        public static Page GetPage(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e is Page page)
                    return page;
            return null;
        }
    }
}
