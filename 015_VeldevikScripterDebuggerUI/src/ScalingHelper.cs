/*
 * Builds image lists from embedded PNG strips, with a normal and a high-DPI variant of each strip,
 * and assigns them to a ListView or a TreeView. DisplayScaledImages receives both loaders as
 * factories and supplies the resulting Images.
 */
namespace Veldevik.Scripter.Debugger.UI
{
    using Veldevik.Common;
    using System.Windows.Forms;

    public static class ScalingHelper
    {
        public static void InitializeScaledImageList(
            System.Windows.Forms.ListView listView,
            string resourceName)
        {
            listView.SmallImageList = LoadScaledImageList(resourceName);
        }

        public static void InitializeScaledImageList(
            System.Windows.Forms.TreeView treeView,
            string resourceName)
        {
            treeView.ImageList = LoadScaledImageList(resourceName);
        }

        private static ImageList LoadScaledImageList(string resourceName)
        {
            // For "BreakpointsImageList" this reads
            // "Veldevik.Scripter.Debugger.UI.Images.BreakpointsImageList.png", and the second
            // lambda reads the same name with "HighDpi" added before ".png".
            System.Func<string, ImageList> getImageList =
                name => ImageListHelper.LoadImageListFromStrip(
                    typeof(ScalingHelper),
                    $"Veldevik.Scripter.Debugger.UI.Images.{name}.png");

            return new DisplayScaledImages(
                () => getImageList(resourceName),
                () => getImageList(resourceName + "HighDpi")).Images;
        }
    }
}
