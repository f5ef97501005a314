using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Veldevik.Common.TypeScript.Native;
using Microsoft.ClearScript.V8;
using Veldevik.Common.TypeScript.Types;

namespace Veldevik.Common.TypeScript.Compiler
{
    public partial class V8Parser : IDisposable
    {
        /// <summary>
        /// Returns a list of "outlining spans" for the file
        /// </summary>
        public IEnumerable<OutliningSpan> GetOutliningSpans(string fileName)
        {
            dynamic arrayData = parser.getOutliningSpans(fileName);
            // Each result's banner text and text span are passed to the OutliningSpan in that
            // order.
            var returnValue = ParserProxyHelpers.JsArrayToEnumerable(
              arrayData, new Func<dynamic, OutliningSpan>(x => new OutliningSpan(x.bannerText,
                                               ParserProxyHelpers.GetTextSpan(x.textSpan))));

            return returnValue;
        }

        /// <summary>
        /// Determines if the specified position the appropriate location to insert
        /// a closing curly brace (used mainly for intellisense).
        /// </summary>
        /// <param name="fileName">Name or path the file being modified</param>
        /// <param name="position">Index of the text insertion position (not line/col)</param>
        /// <param name="openBrace">
        /// Opening brace character, e.g. "{", "[", "(", or "&quot;"
        /// </param>
        /// <returns>bool</returns>
        public bool IsValidBraceCompletionAtPosition(string fileName, Point position, char openBrace)
        {
            // Only the two quote characters are passed through as their character code; any other
            // character, including the brace characters, is sent to the script as 0.
            int openBraceAsInt = 0;
            switch (openBrace)
            {
                case '\'':
                    openBraceAsInt = (int)'\'';
                    break;
                case '"':
                    openBraceAsInt = (int)'\"';
                    break;
            }

            try
            {
                // Y is passed before X here. Any exception thrown inside the engine is reported as
                // "not valid" rather than passed on.
                return parser.isValidBraceCompletionAtPosition(fileName, position.Y, position.X, openBraceAsInt);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a list of "classified span"--a text span and a classification--for
        /// the file.
        /// </summary>
        /// <param name="fileName">Name or path the file being colorized</param>
        /// <returns><see cref="IEnumerable"/></returns>
        public IEnumerable<ClassifiedSpan> GetClassifications(string fileName)
        {
            // This is an iterator method, so the script call runs only when the caller first
            // enumerates the result. Engine errors appear at that point and are not caught.
            dynamic arrayData = parser.getClassifications(fileName);

            foreach (dynamic item in arrayData)
            {
                yield return new ClassifiedSpan(
                    new ClassifiedTypeName(item.classificationType),
                    new TextSpan(item.textSpan.start, item.textSpan.length));
            }
        }

        /// <summary>
        /// Returns a list of "classified span"--a text span and a classification--for
        /// the file.
        /// Result limited to specified positions.
        /// </summary>
        /// <param name="fileName">Name or path the file being colorized</param>
        /// <param name="pos">A start position.</param>
        /// <param name="length">A tail length positions.</param>
        /// <returns><see cref="IEnumerable"/></returns>
        public IEnumerable<ClassifiedSpan> GetClassifications(string fileName, int pos, int length)
        {
            try
            {
                // The results are copied into a list right away, so engine errors raised while
                // reading them are caught by the handler below.
                dynamic arrayData = parser.getPartialClassifications(fileName, pos, length);
                List<ClassifiedSpan> result = new List<ClassifiedSpan>();

                foreach (dynamic item in arrayData)
                {
                    // The casts give the constructor arguments static types, so the constructor
                    // call is resolved at compile time rather than through the dynamic binder.
                    dynamic x = item.textSpan;
                    result.Add(new ClassifiedSpan(
                        new ClassifiedTypeName((String)item.classificationType),
                        new TextSpan((int)x.start, (int)x.length)));
                }

                return result;
            }
            catch
            {
                // The caller cannot tell a failure apart from a range that has no spans.
                return new List<ClassifiedSpan>(); // <- return empty list on any error.
            }
        }
    }
}
