/*
 * Compares the designer code stored in the data source with the text the loader produces from the
 * designer's current state, and writes the new text back only when the two differ. The stored code
 * is read first, then the loader serializes into a buffer, and a single replacement operation
 * carries the whole new text to the source.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Veldevik.FormDesigner.WinForms;

namespace Veldevik.FormDesigner.TypeScript
{
    internal static class SourceDifferencesUtility
    {
        public static void SaveDifferencesInCode(
            IFormDesignerDataSource source,
            IFormDesignerLoader designerLoader,
            IFormDesignerControl designer)
        {
            string code;
            string fullDesignerCode;
            // The text is read inside the using block because the stream is disposed when the
            // block ends.
            using (Stream sem = source.OpenDesignerStream(
                                StreamAccessMode.Read))
            {
                var str = new StreamReader(sem);
                code = str.ReadToEnd();
            }

            var str2 = new StringBuilder();
            designerLoader.Save(str2);
            fullDesignerCode = str2.ToString();

            // Identical text means nothing changed, so no replacement is sent to the source.
            if (code == fullDesignerCode)
            {
                return;
            }

            var replacementOperationsToCode
                = new FormDesignerTextSourceOperations.TextReplacementOperation()
                {
                    NewText = fullDesignerCode,
                    OldTextRegion = new Rectangle(0, 0, 0, int.MaxValue)
                };

            source.ReplaceTextInDesignerCode(
                new FormDesignerTextSourceOperations.TextReplacementOperation[]
                {
                    replacementOperationsToCode
                });
        }

        static void HandleException(Exception exception)
        {
            throw exception;
        }
    }
}
