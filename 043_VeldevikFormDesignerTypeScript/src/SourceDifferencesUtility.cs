/*
 * Reads the designer code as it stands, serializes the designer's current state through the
 * loader, and writes the new text back only when the two differ, as one text replacement operation
 * on the data source.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Text;
using Veldevik.FormDesigner.WinForms;
using static Veldevik.FormDesigner.WinForms.FormDesignerTextSourceOperations;

namespace Veldevik.FormDesigner.TypeScript
{
    internal static class SourceDifferencesUtility
    {
        [SuppressMessage(
            "Globalization", "CA1306:Set locale for data types", Justification = "Clean code")]
        public static void SaveDifferencesInCode(
            IFormDesignerDataSource source, IFormDesignerLoader designerLoader, IFormDesignerControl designer)
        {
            // The read stream is disposed at the end of the using block, before the loader
            // serializes.
            string before;
            using (var sourceBeforeSerialization = source.OpenDesignerStream(StreamAccessMode.Read))
            {
                var reader = new StreamReader(sourceBeforeSerialization);
                before = reader.ReadToEnd();
            }

            StringBuilder betweenBuilder = new();
            designerLoader.Save(betweenBuilder);
            string between = betweenBuilder.ToString();
            // Equal text means nothing changed, so no replacement is sent to the source.
            if (before == between)
                return;
            TextReplacementOperation operation = new()
            {
                NewText = between,
                OldTextRegion = new Rectangle(0, 0, 0, int.MaxValue),
            };

            source.ReplaceTextInDesignerCode(new[] { operation });
        }

        private static void HandleException(Exception exception)
        {
            throw exception;
        }
    }
}
