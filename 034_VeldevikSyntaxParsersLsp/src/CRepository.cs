/*
 * Turns language server completion and signature labels into bare names by cutting each label at
 * its first parenthesis.
 */
using System;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using Veldevik.Syntax.CodeCompletion;
using Veldevik.Syntax;

namespace Veldevik.Syntax.Parsers.Lsp
{
	public class CRepository : LspRepository
	{
		public CRepository(ILspDocumentProvider documentProvider) : base(
			true,
			documentProvider,
			null)
		{
		}

		protected override string GetSignatureName(SignatureInformation value)
		{
			return TrimFunctionParameters(value.Label);
		}

		protected override string GetListMemberName(CompletionItem value)
		{
			// For example, "•printf(const char*, ...)" is cut to "•printf" and then stripped of
			// leading bullets and spaces to give "printf". A label with no "(" is kept whole
			// before the trim.
			return TrimFunctionParameters(value.Label).TrimStart('•', ' ');
		}

		private static string TrimFunctionParameters(string label)
		{
			var bracketIndex = label.IndexOf('(');

			if (bracketIndex == -1)
			{
				return label;
			}

			return label.Substring(0, bracketIndex);
		}
	}
}
