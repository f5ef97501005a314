/*
 * Declares options for an evaluation results tree controller as combinable flags, and string
 * constants naming the images for errors, evaluating rows, static members, and fields and
 * properties by accessibility.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Veldevik.Common;
using Veldevik.Common.Wpf;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;

namespace Veldevik.Scripter.Debugger.UI.Wpf
{
	/// <summary>
	/// Marked as flags with power-of-two values so that options combine with bitwise OR. None is
	/// zero, so test PreserveExpandedNodes with a mask rather than equality.
	/// </summary>
	[Flags]
	public enum EvaluationResultsTreeControllerOptions
	{
		None = 0,
		PreserveExpandedNodes = 1,
	}

	/// <summary>
	/// Each constant's value equals its name, so lookups by these strings stay in step with the
	/// member names.
	/// </summary>
	public static class EvaluationResultsTreeImageNames
	{
		public const string Error = "Error";
		public const string FieldPublic = "FieldPublic";
		public const string FieldPrivate = "FieldPrivate";
		public const string FieldProtected = "FieldProtected";
		public const string FieldInternal = "FieldInternal";
		public const string PropertyPublic = "PropertyPublic";
		public const string PropertyPrivate = "PropertyPrivate";
		public const string PropertyProtected = "PropertyProtected";
		public const string PropertyInternal = "PropertyInternal";
		public const string StaticMembers = "StaticMembers";
		public const string Evaluating = "Evaluating";
	}
}
