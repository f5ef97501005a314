using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Veldevik.Common;

namespace Veldevik.Scripter.Debugger.UI
{
    /// <summary>
    /// The icons of evaluation results (member kind and visibility, errors, the evaluating
    /// placeholder), loaded from the embedded Resources.Evaluation.*.png images.
    /// </summary>
    public class EvaluationResultsTreeImages : IDisposable
    {
        /// <summary>
        /// The order sets the image indices.
        /// </summary>
        public static readonly string[] ImageNames =
        {
            "Error",
            "FieldPublic",
            "FieldPrivate",
            "FieldProtected",
            "FieldInternal",
            "PropertyPublic",
            "PropertyPrivate",
            "PropertyProtected",
            "PropertyInternal",
            "StaticMembers",
            "Evaluating",
        };

        private ImageList imageList;

        public ImageList ImageList
        {
            get
            {
                if (imageList == null)
                {
                    imageList = new ImageList
                    {
                        ColorDepth = ColorDepth.Depth32Bit,
                        ImageSize = DisplayScaling.AutoScale(new Size(16, 16)),
                    };
                    foreach (var name in ImageNames)
                    {
                        imageList.Images.Add(name, new DisplayScaledImage(
                            () => LoadImage(name),
                            () => LoadImage(name + "_HighDpi")).Image);
                    }
                }

                return imageList;
            }
        }

        /// <summary>
        /// -1 for an empty or unknown name.
        /// </summary>
        public int GetImageIndex(string imageName)
        {
            return Array.IndexOf(ImageNames, imageName);
        }

        public void Dispose()
        {
            Utilities.Dispose(ref imageList);
        }

        private static Image LoadImage(string name)
        {
            return Image.FromStream(typeof(EvaluationResultsTreeImages).Assembly.GetManifestResourceStream(
                $"Veldevik.Scripter.Debugger.UI.Resources.Evaluation.{name}.png"));
        }
    }
}
