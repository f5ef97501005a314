/*
 * Creates a V8 script engine, exposes a Tracer to scripts under the name clrTracer, and runs the
 * embedded parser bundle before returning the engine. Callers therefore get an engine whose global
 * script state already holds the bundle.
 */
using System;
using System.Diagnostics;
using System.IO;
using Veldevik.Common.TypeScript.Native;
using Veldevik.Common.TypeScript.Properties;

using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;

namespace Veldevik.Common.TypeScript.Compiler
{
    public static class ParserBundleLoader
    {
        public static V8ScriptEngine Load()
        {
            V8ScriptEngine engine = new V8ScriptEngine();
            engine.AddHostObject("clrTracer", new Tracer());
            engine.Execute("ParserBundle.js", false, Properties.Resources.ParserBundle);
            return engine;
        }

        public class Tracer
        {
            public void Trace(string m)
            {
            }

            /// <summary>
            /// Returns the running stopwatch paired with its message, so the script can pass the
            /// same tuple back to StopStopwatch.
            /// </summary>
            public Tuple<Stopwatch, String> StartStopwatch(string message)
            {
                var watch = new Stopwatch();
                watch.Start();
                return Tuple.Create(watch, message);
            }

            public void StopStopwatch(Tuple<Stopwatch, String> obj)
            {
                obj.Item1.Stop();
            }
        }
    }
}
