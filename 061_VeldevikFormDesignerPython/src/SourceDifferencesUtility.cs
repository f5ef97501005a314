/*
 * Writes a form designer's changes back into its code as small edits. It reads the current
 * designer text from the source and has the loader produce fresh text. If the two differ, a
 * character diff between them becomes text replacement operations, with positions given as line
 * and column in the old text. These are handed to the source with the bottom line first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Veldevik.FormDesigner.WinForms;
using Veldevik.Syntax.Parsers.Python;
using System.IO;
using Veldevik.Syntax;
using System.Collections;
using System.Drawing;

namespace Veldevik.FormDesigner.Python
{
    internal static class SourceDifferencesUtility
    {
        public static void SaveDifferencesInCode(IFormDesignerDataSource source,
            IFormDesignerLoader designerLoader, IFormDesignerControl designer)
        {
            // Turns a character offset in the old text into a column (X) and line (Y) by
            // subtracting each line's length plus its terminator. Example: with lines "ab" and
            // "cd" and "\r\n", offset 5 is greater than 2, so Y becomes 1 and the offset becomes
            // 1; 1 is at most 2, so the result is (1,1).
            Point AbsolutePositionToTextPoint(IList<string> list, int position, string lineTerminator)
            {
                Point point = new Point(0, 0);
                int lineLength;
                int terminatorLength = lineTerminator.Length;
                int linesCount = list.Count;
                while (position > 0)
                {
                    // Past the last line the length counts as zero, so an offset beyond the text
                    // keeps moving Y down.
                    lineLength = point.Y < linesCount ? list[point.Y].Length : 0;
                    if (position > lineLength)
                    {
                        point.Y++;
                    }
                    else
                    {
                        point.X = position;
                        break;
                    }
                    // Advance the character position.
                    position -= lineLength + terminatorLength;
                }
                return point;
            }

            string currentData;
            using (Stream stream = source.OpenDesignerStream(StreamAccessMode.Read))
            {
                currentData = new StreamReader(stream).ReadToEnd();
            }

            StringBuilder stringBuilder = new StringBuilder();
            designerLoader.Save(stringBuilder);
            string newData = stringBuilder.ToString();

            // Identical text means there is nothing to write, so no replacement is sent.
            if (currentData == newData)
            {
                return;
            }

            // let's create diff of this two texts
            var resultOperations = new List<FormDesignerTextSourceOperations.TextReplacementOperation>();
            // Splitting on "\r\n" matches the terminator given to the offset helper, so each
            // line's length leaves out the terminator.
            var oldLines = currentData.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
            var newLines = newData.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
            var dmp = new Classes.diff_match_patch();
            var diff = dmp.diff_main(currentData, newData);
            dmp.diff_cleanupSemantic(diff);
            string text = string.Empty;
            Point startPosition = Point.Empty,
                  endPosition = Point.Empty;

            // This is the offset reached in the old text. EQUAL and DELETE runs advance it because
            // they use up old text, and INSERT runs do not.
            int visitedPatchLength = 0;

            for (int i = 0; i < diff.Count; i++)
            {
                switch (diff[i].operation)
                {
                    case Classes.Operation.EQUAL:
                        visitedPatchLength += diff[i].text.Length;
                        break;
                    case Classes.Operation.INSERT:
                        text = diff[i].text;
                        // An insertion is an empty region at the current point in the old text,
                        // with the inserted text as its replacement.
                        startPosition = AbsolutePositionToTextPoint(oldLines, visitedPatchLength, "\r\n");
                        var insertOperation = new FormDesignerTextSourceOperations.TextReplacementOperation();
                        insertOperation.NewText = text;
                        insertOperation.OldTextRegion = new Rectangle(startPosition.X, startPosition.Y, 0, 0);
                        resultOperations.Add(insertOperation);
                        break;
                    case Classes.Operation.DELETE:
                        text = diff[i].text;
                        startPosition = AbsolutePositionToTextPoint(oldLines, visitedPatchLength, "\r\n");
                        // The region runs from the start point to the point just after the deleted
                        // text. Its width and height are the column and line differences.
                        endPosition = AbsolutePositionToTextPoint(oldLines, visitedPatchLength + text.Length, "\r\n");
                        var deleteOperation = new FormDesignerTextSourceOperations.TextReplacementOperation();
                        deleteOperation.NewText = string.Empty;
                        deleteOperation.OldTextRegion = new Rectangle(startPosition.X, startPosition.Y,
                            endPosition.X - startPosition.X, endPosition.Y - startPosition.Y);
                        resultOperations.Add(deleteOperation);
                        visitedPatchLength += text.Length;
                        break;
                }
            }

            // Every region was measured against the old text. Applying lines further down first
            // keeps the line numbers of edits above them valid.
            source.ReplaceTextInDesignerCode(resultOperations.OrderByDescending(x => x.OldTextRegion.Y).ToArray());
        }

        /// <summary>
        /// Throws the given exception again for the caller to handle.
        /// </summary>
        static void HandleException(Exception exception)
        {
            throw exception;
        }
    }
}
