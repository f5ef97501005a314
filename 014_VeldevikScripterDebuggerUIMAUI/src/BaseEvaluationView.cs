using System.Diagnostics.CodeAnalysis;
using Veldevik.Common;
using Microsoft.Maui.Controls;

namespace Veldevik.Scripter.Debugger.UI.MAUI;

/// <summary>
/// Base class for views that allow for evaluation of expressions.
/// </summary>
public class BaseEvaluationView : DebuggerContentView
{
}
