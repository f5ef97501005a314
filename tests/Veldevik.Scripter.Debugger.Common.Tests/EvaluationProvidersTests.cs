using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Veldevik.Common;
using Veldevik.Scripter.Debugger.ExpressionEvaluation;
using Xunit;

namespace Veldevik.Scripter.Debugger.Common.Tests
{
    public class EvaluationProvidersTests
    {
        private class Sample
        {
            public static int Count = 2;
            private int hidden = 1;
            public int Visible = 3;
        }

        private class Value : DebuggerValue
        {
            public object Object;
            public override string Name => null;
            public override bool IsArrayType => Object is Array;
        }

        /// <summary>
        /// Evaluates "s" to a Sample and lists fields through MemberEvaluationService.
        /// </summary>
        private class Site : IEvaluationProviderSite
        {
            private IEnumerable<FieldInfo> Fields(DebuggerValue v, EvaluatedMemberAttributes a) =>
                ((Value)v).Object.GetType().GetFields(MemberEvaluationService.GetBindingFlagsForMemberAttributes(a))
                    .Where(MemberEvaluationService.GetFieldPredicateForMemberAttributes(a));

            public bool HasMembers(DebuggerValue v, EvaluatedMemberAttributes a) => Fields(v, a).Any();

            public IEnumerable<EvaluationResult> EvaluateMembersOrArrayElements(string e, DebuggerValue v, EvaluatedMemberAttributes a,
                Func<FieldInfo, bool> f = null, Func<MethodInfo, bool> m = null) =>
                Fields(v, a).Select(x => new ValueEvaluationResult(e + "." + x.Name, x.Name,
                    new EvaluatedMemberMetadata(x.FieldType.FullName, EvaluatedMemberKind.Field, MemberEvaluationService.GetFieldVisibility(x), x.IsStatic),
                    x.GetValue(((Value)v).Object).ToString(), false));

            public Result<DebuggerValue> EvaluateExpression(string e) =>
                e == "s" ? Result.Ok<DebuggerValue>(new Value { Object = new Sample() }) : Result.Fail<DebuggerValue>("unknown " + e);

            public EvaluationResult GetExpressionEvaluationResult(string e, Result<DebuggerValue> v) =>
                v.IsFailure ? new ErrorEvaluationResult(e, e, v.ErrorMessage) : new ValueEvaluationResult(e, e, null, "{Sample}", true);

            public Type GetValueType(DebuggerValue v) => ((Value)v).Object.GetType();

            public void EnsureAssemblyLoadedToProcess(AssemblyName n) { }

            public string GetObjectCreationExpression(string c, string p) => c + "(" + p + ")";
        }

        private static string Rows(IEnumerable<EvaluationResult> results) =>
            string.Join(" ", results.Select(x => x is GroupEvaluationResult g ? "[" + g.Expression + "]" : x.Name));

        [Fact]
        public void Providers_ExpandBySpecifiers_WithGroupRows()
        {
            var factory = new EvaluationProviderFactory(new Site());

            Assert.Equal("Visible [s, hidden] [s, static]", Rows(factory.CreateProvider("s", EvaluationOptions.Default).EvaluateChildren("s")));
            Assert.Equal("hidden", Rows(factory.CreateProvider("s, hidden", EvaluationOptions.Default).EvaluateChildren("s, hidden")));
            Assert.Equal("Count", Rows(factory.CreateProvider("s, static", EvaluationOptions.Default).EvaluateChildren("s, static")));
            Assert.Equal("hidden Visible Count", Rows(factory.CreateProvider("s", EvaluationOptions.LegacyAllMembersMode).EvaluateChildren("s")));
            var error = Assert.IsType<ErrorEvaluationResult>(factory.CreateProvider("t", EvaluationOptions.Default).EvaluateChildren("t").Single());
            Assert.Equal("unknown t", error.ErrorMessage);
        }
    }
}
