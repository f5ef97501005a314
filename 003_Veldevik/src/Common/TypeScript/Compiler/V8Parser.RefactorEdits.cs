/*
 * Asks the TypeScript language service running in V8 for the edits of a named refactor over a
 * range, and turns the returned JavaScript objects into a RefactorEditInfo. The result holds a
 * list of FileTextChanges, each with its own list of TextChange entries. Yields null if the script
 * returns nothing or any call throws.
 */
using Veldevik.Common.TypeScript.Native;
using Veldevik.Common.TypeScript.Types;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;
using System;
using System.Drawing;

namespace Veldevik.Common.TypeScript.Compiler
{
	/// <summary>
	/// Implements sample wrapper class to use TypeScript language service.
	/// </summary>
	public partial class V8Parser : IDisposable
	{
		/// <summary>
		/// Gets edits for refactor.
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="startPos"></param>
		/// <param name="endPos"></param>
		/// <param name="refactorName"></param>
		/// <param name="actionName"></param>
		/// <returns></returns>
		public RefactorEditInfo GetEditsForRefactor(
			string fileName,
			Point startPos,
			Point endPos,
			string refactorName,
			string actionName)
		{
			try
			{
				dynamic formatOptions = parser.getDefaultFormatCodeOptions();
				// Point.Y supplies the line and Point.X the offset, so callers must build both
				// points in that order.
				dynamic edits = parser.getEditsForRefactor(
					fileName,
					formatOptions,
					startPos.Y, // startLine
					startPos.X, // startOffset
					endPos.Y, // endLine
					endPos.X, // endOffset
					refactorName,
					actionName);
				// Undefined is how ClearScript marks a JavaScript undefined result.
				if (edits == null || edits is Undefined)
					return null;

				Func<dynamic, CodeActionCommand> commandFunc = x => new CodeActionCommand();

				Func<dynamic, TextChange> textChangeFunc =
					x => new TextChange(ParserProxyHelpers.GetTextSpan(x.span), x.newText);

				Func<dynamic, FileTextChanges> changesFunc = x => new FileTextChanges(
					x.fileName, 
					ParserProxyHelpers.JsArrayToEnumerable(x.textChanges, textChangeFunc));

				// Converts in nested order: editFunc maps edits through changesFunc, which maps
				// textChanges through textChangeFunc.
				Func<dynamic, RefactorEditInfo> editFunc = x => new RefactorEditInfo(
					ParserProxyHelpers.JsArrayToEnumerable(x.edits, changesFunc),
					x.renameFilename,
					x.renameLocation,
					ParserProxyHelpers.JsArrayToEnumerable(x.commands, commandFunc));

				return editFunc(edits);
			}
			catch
			{
				// Callers get null both on failure and when there are no edits.
				return null;
			}
		}
	}
}
