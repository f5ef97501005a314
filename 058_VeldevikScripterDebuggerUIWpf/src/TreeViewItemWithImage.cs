/*
 * A tree view item whose header is a horizontal row: a 16 by 16 image followed by text. Both child
 * controls are built in the constructor, so Image and Text can be set at any point after
 * construction. Text reads and writes the text block directly, while Image also keeps its source
 * in a field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
    internal class TreeViewItemWithImage : TreeViewItem
    {
        private ImageSource imageSource;
        private TextBlock textBlock;
        private Image image;

        public TreeViewItemWithImage()
        {
            InitializeControls();
        }

        public ImageSource Image
        {
            get
            {
                return imageSource;
            }

            set
            {
                imageSource = value;
                image.Source = imageSource;
            }
        }

        public string Text
        {
            get
            {
                return textBlock.Text;
            }

            set
            {
                textBlock.Text = value;
            }
        }

        private void InitializeControls()
        {
            StackPanel displayStack = new StackPanel();
            displayStack.Orientation = Orientation.Horizontal;
            this.Header = displayStack;

            // The right margin of 4 separates the icon from the text, and the fixed size keeps
            // text aligned even when no image is set.
            image = new Image
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 4, 0),
                Width = 16,
                Height = 16
            };
            displayStack.Children.Add(image);

            textBlock = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
            };
            displayStack.Children.Add(textBlock);
        }
    }
}
