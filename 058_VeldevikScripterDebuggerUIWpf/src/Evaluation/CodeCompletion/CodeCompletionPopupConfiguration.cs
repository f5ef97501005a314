/*
 * Holds what a code completion popup needs to draw symbol icons: a plain and an alpha image array,
 * plus a function mapping each SymbolKind to an index. All three are fixed at construction.
 */
namespace Veldevik.Scripter.Debugger.UI.Wpf.Evaluation.CodeCompletion
{
    using System;
    using System.Windows.Media;
    using Veldevik.Scripter.Debugger.ExpressionEvaluation.CodeCompletion;

    public class CodeCompletionPopupConfiguration
    {
        public CodeCompletionPopupConfiguration(ImageSource[] imageList, ImageSource[] alphaImageList, Func<SymbolKind, int> getImageIndexFunc)
        {
            this.ImageList = imageList;
            this.AlphaImageList = alphaImageList;
            this.GetImageListIndexFunc = getImageIndexFunc;
        }

        public ImageSource[] ImageList { get; private set; }

        public ImageSource[] AlphaImageList { get; private set; }

        /// <summary>
        /// Gives the position of a kind's icon, which callers use to index the image arrays.
        /// </summary>
        public Func<SymbolKind, int> GetImageListIndexFunc { get; private set; }
    }
}
