/*
 * Calls a method by name on a dynamic object at runtime through a C# runtime-binder call site
 * built by reflection for the given argument count. Call sites are cached in a static dictionary
 * keyed by method name and argument count, so all instances share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using System.Linq.Expressions;

using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

namespace Veldevik.Scripter.TypeScript
{
    class DynamicMethodInvoker
    {
        public object Invoke(dynamic dynamicObject, string methodName, object[] args)
        {
            if (args == null)
                args = new object[] { };

            // Calls with the same name and count reuse one site even when argument types differ;
            // the site rebinds for new runtime types.
            var key = Tuple.Create(methodName, args.Length);

            object callSite;
            if (!CallSiteCache.TryGetValue(key, out callSite))
                CallSiteCache[key] = callSite = CreateCallSite(methodName, args);

            List<object> callSiteAndArgs = new List<object>();
            callSiteAndArgs.Add(callSite);
            callSiteAndArgs.Add(dynamicObject);
            callSiteAndArgs.AddRange(args);

            // The site's Target delegate takes the site itself, then the receiver, then the
            // arguments, which is the order of the list built above.
            var @delegate = (Delegate)callSite.GetType().GetField("Target").GetValue(callSite);

            return @delegate.DynamicInvoke(callSiteAndArgs.ToArray());
        }

        static readonly Dictionary<Tuple<string, int>, object> CallSiteCache = new Dictionary<Tuple<string, int>, object>();

        static CallSiteBinder CreateBinder(string methodName, int argCount)
        {
            var argInfo = new List<CSharpArgumentInfo>();
            // One argument info for the receiver plus one per argument, so two arguments give
            // three entries.
            for (int i = 0; i <= argCount; i ++)
            {
                argInfo.Add(CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null));
            }
            return Binder.InvokeMember(CSharpBinderFlags.None, methodName, null, typeof(object), argInfo);
        }

        static Type GetCallSiteType(int argsCount)
        {
            // Func type parameters are CallSite, the receiver, each argument, and the return type
            // last; two arguments give Func<CallSite, object, object, object, object>.
            List<Type> subTypes = new List<Type>(new Type[] { typeof(CallSite), typeof(object), typeof(object) });
            for (int i = 0; i < argsCount; i ++) subTypes.Add(typeof(object));

            var subTypesArray = subTypes.ToArray();
            var funcType = Expression.GetFuncType(subTypesArray);
            var siteType = typeof(CallSite<>).MakeGenericType(funcType);

            return siteType;
        }

        object CreateCallSite(string methodName, object[] args)
        {
            var binder = CreateBinder(methodName, args.Length);
            
            // CSharp.CallSite`1[targettype, argtypes...]        
            var callSiteType = GetCallSiteType(args.Length);
            var site = callSiteType.GetMethod("Create", BindingFlags.Static | BindingFlags.Public).Invoke(null, new object[] { binder });
            return site;
        }
    }
}
