/*
 * Holds the outcome of one compile: a success flag with the compiler diagnostics, or the exception
 * that stopped compilation. In the exception case Success is false and Diagnostics is a default
 * array.
 */
using System;
using System.Collections.Immutable;
using Microsoft.CodeAnalysis;

namespace Veldevik.FormDesigner.WinForms.Roslyn
{
	public struct CompileResult
	{
		public ImmutableArray<Diagnostic> Diagnostics;
		public Exception Exception;
		public bool Success;
		
		public CompileResult(bool success, ImmutableArray<Diagnostic> diagnostics)
		{
			Success = success;
			Diagnostics = diagnostics;
			Exception = null;
		}

		public CompileResult(Exception exception)
		{
			Diagnostics = default(ImmutableArray<Diagnostic>);
			Success = false;
			Exception = exception;
		}
	}
}
