using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Veldevik.Common.TypeScript.Native;
using Veldevik.Common.TypeScript.Types;


using Microsoft.ClearScript;
using Microsoft.ClearScript.JavaScript;
using Microsoft.ClearScript.V8;
namespace Veldevik.Common.TypeScript.Compiler
{
	/// <summary>This class wraps the Microsoft V8 functionality for applications when interacting with the Typescript compiler</summary>
	public partial class V8Parser : IDisposable
	{
		/// <summary>
		/// Gets the doc comment template at a requested location.  Pitched this model over having
		/// the concept of suggestions that only come from a visitor as this design gives more power to the
		/// visitor consumer.
		/// </summary>
		/// <param name="fileName">The file name under question.</param>
		/// <param name="position">The zero-indexed position in the script text to get the suggestion for.</param>
		/// <returns>TextInsertion describing the new text and final position of the caret (if provided, otherwise -1)</returns>
		public TextInsertion GetDocCommentTemplateAtPosition( string fileName, Point position )
		{
			try
			{
				// The JavaScript side takes line before column, so Point.Y is passed as the line
				// and Point.X as the character.
				dynamic suggestion = parser.getDocCommentTemplateAtPosition( fileName, position.Y, position.X );
				// An Undefined result means no template applies at this location, and the caller
				// gets null rather than an empty insertion.
				return (suggestion is Undefined) ? null : new TextInsertion(suggestion.newText, suggestion.caretOffset);
			}
			catch
			{
				// Any script or conversion failure is reported the same way as no template, so
				// callers only need to handle null.
				return null;
			}
		}

		/// <summary>Gets a set of text changes to apply in order to format a document that can be applied in order.</summary>
		/// <param name="fileName">Name of the file.</param>
		/// <returns>IEnumerable&lt;TextChange&gt;.</returns>
		public IEnumerable<TextChange> GetFormattingEditsForDocument( string fileName )
		{
			// This overload has no try/catch, so a script error propagates to the caller, unlike
			// the range and keystroke overloads.
			return GetFormattingEditsImplementation( fileName, () => parser.getFormattingEditsForDocument( fileName ) );
		}

		/// <summary>Gets a set of text changes to apply in order to format a document that can be applied in order.</summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="options">The options for formatting that lead to these results.</param>
		/// <returns>IEnumerable&lt;TextChange&gt;.</returns>
		public IEnumerable<TextChange> GetFormattingEditsForDocument( string fileName, FormatCodeOptions options )
		{
			return GetFormattingEditsImplementation( fileName, () => parser.getFormattingEditsForDocumentWitOptions( fileName, options ) );
		}

		/// <summary>Gets the default format code options as defined by the Typescript compiler.</summary>
		/// <returns>FormatCodeOptions.</returns>
		public FormatCodeOptions GetDefaultFormatCodeOptions()
		{
			// This call is unguarded, so an engine failure surfaces as an exception instead of a
			// default options object.
			dynamic m_OptionsRaw = parser.getDefaultFormatCodeOptions();
			return ParserProxyHelpers.GetFormatCodeOptions( m_OptionsRaw );
		}

		/// <summary>Gets a set of text changes to apply in order to format a document that can be applied in order.</summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="start">The start.</param>
		/// <param name="end">The end.</param>
		/// <returns>IEnumerable&lt;TextChange&gt;.</returns>
		public IEnumerable<TextChange> GetFormattingEditsForRange( string fileName, int start, int end )
		{
			try
			{
				return GetFormattingEditsImplementation( fileName, () => parser.getFormattingEditsForRange( fileName, start, end ) );
			}
			catch
			{
				// A failed request yields an empty list, which applying in order leaves the text
				// unchanged.
				return new List<TextChange>();
			}
		}

		/// <summary>Gets a set of text changes to apply in order to format a document that can be applied in order.</summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="start">The start.</param>
		/// <param name="end">The end.</param>
		/// <param name="options">The options for formatting that lead to these results.</param>
		/// <returns>IEnumerable&lt;TextChange&gt;.</returns>
		public IEnumerable<TextChange> GetFormattingEditsForRange( string fileName, int start, int end, FormatCodeOptions options )
		{
			try
			{
				// The lambda defers the script call until GetFormattingEditsImplementation runs
				// it, so exceptions thrown there are caught here.
				return GetFormattingEditsImplementation( fileName, () => parser.getFormattingEditsForRangeWithOptions( fileName, start, end, options ) );
			}
			catch
			{
				return new List<TextChange>();
			}
		}

		/// <summary>Gets the Typescript formatted position of a line and character in a file after changes.</summary>
		/// <param name="fileName">The name of the file.</param>
		/// <param name="position">The position.</param>
		/// <returns>System.Int32.</returns>
		public int GetPositionOfLineAndCharacter( string fileName, Point position )
		{
			try
			{
				dynamic sourceFile = parser.getSourceFile( fileName );
				// The result is an offset in the text; a missing file or out-of-range point lands
				// in the catch and returns -1.
				return (int)ParserProxyHelpers.GetPositionOfLineAndCharacter( sourceFile, position );
			}
			catch
			{
				// -1 is the failure sentinel, since a valid offset is never negative.
				return -1;
			}
		}

		/// <summary>
		/// Unlike GetPositionOfLineAndCharacter, this has no fallback and throws when the file or
		/// offset cannot be resolved.
		/// </summary>
		public Point GetLineAndCharacterOfPosition( string fileName, int position )
		{
			dynamic sourceFile = parser.getSourceFile( fileName );
			return (Point)ParserProxyHelpers.GetLineAndCharacterOfPosition( sourceFile, position );
		}

		/// <summary>Gets the formatting changes for a document.</summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="position">The position.</param>
		/// <param name="key">The action performed.</param>
		/// <param name="options">The options.</param>
		/// <returns>IEnumerable&lt;TextChange&gt;.</returns>
		public IEnumerable<TextChange> GetFormattingEditsAfterKeystroke( string fileName, int position, string key, FormatCodeOptions options )
		{
			try
			{
				// The key is the text just typed, which decides which formatting rules apply at
				// that position.
				return GetFormattingEditsImplementation( fileName, () => parser.getFormattingEditsAfterKeystrokeWithOptions( fileName, position, key, options ) );
			}
			catch
			{
				return new List<TextChange>();
			}
		}
	}
}
