/*
 * Evaluates watch expressions in the paused IronPython frame and turns values and their children
 * into display results. EvaluateExpression and EvaluateChildren are the entry points. Each marks
 * an evaluation as in progress and asks EvaluationProviderFactory for a provider. The provider
 * calls back through IEvaluationProviderSite to run the Python code, build results, check for
 * children and expand members or array elements. Member listing tries the OldInstance evaluator
 * first and falls back to reflection. Child expressions are built by joining text, so a member's
 * expression is the parent's followed by a dot and its name.
 */
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Veldevik.Scripter.IronPython;
using IronPython.Compiler;
using IronPython.Hosting;
using IronPython.Runtime;
using Microsoft.Scripting.Ast;
using Microsoft.Scripting.Hosting;
using Microsoft.Scripting.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using MSAst = Microsoft.Scripting.Ast;

namespace Veldevik.Scripter.Debugger.IronPython.ExpressionEvaluation
{
	class ExpressionEvaluationService :
		IEvaluationProviderSite,
		IMemberAccessExpressionBuilder
	{
		private const string CurrentExceptionVariableName = "__debugger_current_exception";
		readonly Func<global::IronPython.Runtime.Exceptions.TraceBackFrame> getCurrentFrame;
		readonly Func<object> getCurrentException;

		IScriptRun script;

		/// <summary>
		/// Blocks a second evaluation from starting while one runs: both entry points throw when
		/// this is already set and clear it in finally.
		/// </summary>
		volatile bool evaluationInProgress;
		CancellationToken cancellationToken;

		EvaluationProviderFactory evaluationProviderFactory;
		public ExpressionEvaluationService(IScriptRun script, Func<global::IronPython.Runtime.Exceptions.TraceBackFrame> getCurrentFrame, Func<object> getCurrentException)
		{
			this.getCurrentFrame = getCurrentFrame;
			this.script = script;
			this.getCurrentException = getCurrentException;
		}

		public EvaluationProviderFactory EvaluationProviderFactory
		{
			get
			{
				// The factory is created on first use and reused for all later evaluations.
				if (evaluationProviderFactory == null)
				{
					evaluationProviderFactory = new EvaluationProviderFactory(this);
				}
				return evaluationProviderFactory;
			}
		}

		private string NullStringValue => "null";

		Result<DebuggerValue> IEvaluationProviderSite.EvaluateExpression(string expression)
		{
			// This must run before the scope is built, since it decides whether the current
			// exception is published to the frame's globals.
			bool isExceptionEvaluation = TryPreprocessExceptionEvaluationExpression(ref expression);
			var engine = ((Veldevik.Scripter.IronPython.IronPythonScriptHost)script.ScriptHost).Engine;
			// A fresh scope per evaluation holds only the three variables read by the eval line
			// below.
			var scope = engine.CreateScope();

			var frame = getCurrentFrame();
			scope.SetVariable("__locals", frame.f_locals);
			if (isExceptionEvaluation)
			{
				// The exception is stored in the frame's globals under the name that the rewritten
				// expression refers to, so Python eval can resolve it.
				frame.f_globals[CurrentExceptionVariableName] = getCurrentException();
			}
			scope.SetVariable("__globals", frame.f_globals);
			scope.SetVariable("__expression", expression);

			var result = engine.Execute("eval(__expression, __globals, __locals)", scope);
			// The result is named by the expression text after any $exception rewrite.
			return Result.Ok<DebuggerValue>(new ObjectValue(result, expression));
		}
		public void EnsureAssemblyLoadedToProcess(AssemblyName assemblyName)
		{
			var engine = ((Veldevik.Scripter.IronPython.IronPythonScriptHost)script.ScriptHost).Engine;
			// Loads the assembly into the engine's runtime so evaluated expressions can reference
			// its types.
			engine.Runtime.LoadAssembly(Assembly.Load(assemblyName));
		}

		public EvaluationResult EvaluateExpression(string expression, CancellationToken cancellationToken)
		{
			if (evaluationInProgress)
			{
				throw new Exception("Process is already evaluating some expression");
			}

			evaluationInProgress = true;
			this.cancellationToken = cancellationToken;
			try
			{
				var provider = EvaluationProviderFactory.CreateProvider(expression, EvaluationOptions.Default);
				return provider.Evaluate(expression);
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception exc)
			{
				// Cancellation passes through unchanged; any other failure is wrapped, with the
				// original kept as the inner exception.
				throw new Exception("Cannot evaluate expression.", exc);
			}
			finally
			{
				evaluationInProgress = false;
				this.cancellationToken = CancellationToken.None;
			}
		}

		public IEnumerable<EvaluationResult> EvaluateChildren(string expression, EvaluationOptions options, CancellationToken cancellationToken)
		{
			if (evaluationInProgress)
			{
				throw new Exception("Process is already evaluating some expression");
			}

			evaluationInProgress = true;
			this.cancellationToken = cancellationToken;
			try
			{
				var provider = EvaluationProviderFactory.CreateProvider(expression, options);
				// Unlike EvaluateExpression, failures here reach the caller unwrapped.
				return provider.EvaluateChildren(expression);
			}
			finally
			{
				evaluationInProgress = false;
				this.cancellationToken = CancellationToken.None;
			}
		}

		public IEnumerable<EvaluationResult> EvaluateMembersOrArrayElements(
			string expression,
			DebuggerValue valueBase,
			EvaluatedMemberAttributes allowedAttributes,
			Func<FieldInfo, bool> fieldPredicate = null,
			Func<MethodInfo, bool> methodPredicate = null)
		{
			var value = (ObjectValue)valueBase;
			// Arrays list their elements instead of their members.
			if (value.IsArrayType)
			{
				return EvaluateArrayElements(expression, value);
			}

			var members = EvaluateMembers(value.Value, allowedAttributes, fieldPredicate, methodPredicate);

			// Select is lazy, so each member's result is built only when the caller enumerates it.
			var results = members.Select(x => GetEvaluationResult(expression, x));
			return results;
		}



		EvaluationResult IEvaluationProviderSite.GetExpressionEvaluationResult(string expression, Result<DebuggerValue> mv)
		{
			if (mv.IsFailure)
			{
				// A failed evaluation becomes an error result whose expression and name are both
				// the expression text.
				return GetErrorResult(expression, mv.ErrorMessage);
			}
			else
			{
				return GetExpressionEvaluationResult(expression, mv.Value);
			}
		}

		public Type GetValueType(DebuggerValue valueBase)
		{
			var value = (ObjectValue)valueBase;
			if (value.Value?.GetType() is Type type)
			{
				return type;
			}

			return null;
		}

		public bool HasMembers(DebuggerValue valueBase, EvaluatedMemberAttributes allowedAttributes)
		{
			var value = ((ObjectValue)valueBase).Value;
			if (value == null)
			{
				return false;
			}

			// Old-style Python instances are answered by the dynamic evaluator; everything else
			// goes to reflection.
			if (DynamicMembersEvaluator.TryCheckHasMembers(value, allowedAttributes, out var result))
			{
				return result;
			}

			return ReflectionMembersEvaluator.HasMembers(value, allowedAttributes);
		}

		/// <summary>
		/// For example, "arr" with indices {2} gives "arr[2]", and with {1, 2} gives "arr[1,2]".
		/// </summary>
		public string MakeArrayElementAccessExpression(string arrayExpression, int[] indices)
			=> arrayExpression + "[" + string.Join(",", indices) + "]";

		public string MakeMemberAccessExpression(string left, string right)
			=> left + "." + right;

		string IEvaluationProviderSite.GetObjectCreationExpression(string className, string parameterList)
			=> className + "(" + parameterList + ")";





		/// <summary>
		/// C# supports using '$exception' to get the 'native' version of the current exception.
		/// IronPython supports exception thrown from C# code.
		/// Because of this usefulness to get original C# exception object from a wrapped/translated IronPython exception,
		/// we preprocess the IronPython evaluation expession to be able to break into a frame containing the current exception.
		/// </summary>
		private bool TryPreprocessExceptionEvaluationExpression(ref string expression)
		{
			// For example, "$exception.Message" becomes "__debugger_current_exception.Message" and
			// the method returns true.
			if (expression.Contains("$exception"))
			{
				expression = expression.Replace("$exception", CurrentExceptionVariableName);
				return true;
			}

			return false;
		}

		private EvaluationResult GetExpressionEvaluationResult(
			string expression,
			DebuggerValue valueBase,
			EvaluatedMemberMetadata metadata = null)
		{
			var value = (ObjectValue)valueBase;
			// Without caller metadata, the type name comes from the runtime value, and kind and
			// visibility are None.
			metadata = metadata ?? new EvaluatedMemberMetadata(
				value?.Value?.GetType()?.FullName, EvaluatedMemberKind.None, EvaluatedMemberVisibility.None, false);

			// A null wrapper shows as "null" under the expression text. A wrapper holding null
			// reaches ObjectToString and also shows "null", with no children.
			if (value == null)
			{
				return new ValueEvaluationResult(
					expression, expression, metadata, NullStringValue, false);
			}

			return new ValueEvaluationResult(
				expression, value.Name, metadata, ObjectToString(value.Value), ValueHasChildren(value.Value));
		}

		private bool ValueHasChildren(object value)
		{
			if (value == null)
			{
				return false;
			}

			Type type = value.GetType();
			// Arrays always have children and primitives never do. Other values are checked for
			// public or internal instance members that return a value.
			return type.IsArray || (!type.IsPrimitive && ((IEvaluationProviderSite)this).HasMembers(new ObjectValue(value, null), EvaluatedMemberAttributes.Public
								 | EvaluatedMemberAttributes.Internal | EvaluatedMemberAttributes.ReturnsValue | EvaluatedMemberAttributes.Instance));
		}

		/// <summary>
		/// For example, 5 shows as 5, "abc" shows as "abc" in quotes, and any other object shows as
		/// its ToString text in braces.
		/// </summary>
		private string ObjectToString(object obj)
		{
			if (obj == null)
			{
				return NullStringValue;
			}
			else if (!obj.GetType().IsPrimitive && !(obj is string))
			{
				return "{" + (obj != null ? obj.ToString() : null) + "}";
			}
			else if (obj is string)
			{
				return "\"" + (string)obj + "\"";
			}
			else
			{
				return obj.ToString();
			}
		}

		private EvaluationResult GetErrorResult(string expression, string errorMessage)
		{
			return new ErrorEvaluationResult(expression, expression, errorMessage);
		}

		private IEnumerable<ObjectValue> GetArrayItems(ObjectValue value)
		{
			Array array = (Array)value.Value;
			if (array.Rank != 1)
			{
				// Only one-dimensional arrays are listed. Because this is an iterator, the
				// exception is raised when EvaluateArrayElements starts enumerating.
				throw new System.NotSupportedException();
			}

			for (int i = 0; i < array.Length; i++)
			{
				yield return new ObjectValue(array.GetValue(i), string.Format("[{0}]", i));
			}

		}

		private IEnumerable<EvaluationResult> EvaluateArrayElements(string expression, ObjectValue value)
		{
			List<EvaluationResult> resultList = new List<EvaluationResult>();
			var items = GetArrayItems(value);
			int index = 0;
			foreach (ObjectValue item in items)
			{
				// Each element's expression is the parent's with its index, such as "arr[0]",
				// while its display name stays the "[0]" set in GetArrayItems.
				string name = MakeArrayElementAccessExpression(expression, new int[] { index++ });
				EvaluationResult result = GetExpressionEvaluationResult(name, item);
				resultList.Add(result);
			}

			return resultList;
		}

		IEnumerable<MemberValue> EvaluateMembers(
			object value,
			EvaluatedMemberAttributes allowedAttributes,
			Func<FieldInfo, bool> fieldPredicate,
			Func<MethodInfo, bool> methodPredicate)
		{
			if (DynamicMembersEvaluator.TryEvaluateMembers(value, out var result))
			{
				return result;
			}

			return ReflectionMembersEvaluator.EvaluateMembers(value, allowedAttributes, fieldPredicate, methodPredicate);
		}

		EvaluationResult GetEvaluationResult(string parentExpression, MemberValue childValue)
		{
			// For example, a member Count under "obj" gets the expression "obj.Count" and keeps
			// the member's own type name, kind and visibility.
			string expression = MakeMemberAccessExpression(parentExpression, childValue.Name);
			var metadata = new EvaluatedMemberMetadata(
				childValue.TypeName, childValue.Kind, childValue.Visibility, false);
			return GetExpressionEvaluationResult(
				expression, new ObjectValue(childValue.Value, childValue.Name), metadata);
		}		
	}
}
