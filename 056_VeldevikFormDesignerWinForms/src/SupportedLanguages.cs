/*
 * Lists the string values accepted for the designer's Language property and exposes them through
 * All in the order CSharp, VisualBasic, TypeScript, JavaScript.
 */
using System.Collections.Generic;

namespace Veldevik.FormDesigner.WinForms
{
	/// <summary>
	/// Values of "Language" property for this designer.
	/// </summary>
	public static class SupportedLanguages
	{
		public const string CSharp = "CSharp";

		public const string VisualBasic = "VisualBasic";

		public const string TypeScript = "TypeScript";

		public const string JavaScript = "Javacript"; // Please do not change this!

		static string[] all = new[] {CSharp, VisualBasic, TypeScript, JavaScript};

		public static IEnumerable<string> All
		{
			get { return all; }
		}


	}

}
