/*
 * The console example. Each subcommand is a static method of partial class Program marked
 * [Command]; every area keeps its commands in its own file (SyntaxCommands.cs, ...), so adding
 * one needs no change here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Veldevik.Examples.Console
{
    /// <summary>
    /// Marks a static method <c>int Name(string[] args)</c> of Program as a subcommand.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(string name, string usage)
        {
            Name = name;
            Usage = usage;
        }

        public string Name { get; }

        public string Usage { get; }
    }

    public static partial class Program
    {
        public static int Main(string[] args)
        {
            var commands = typeof(Program).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(m => (Method: m, Attr: m.GetCustomAttribute<CommandAttribute>()))
                .Where(c => c.Attr != null)
                .ToDictionary(c => c.Attr.Name, StringComparer.OrdinalIgnoreCase);

            if (args.Length == 0 || !commands.TryGetValue(args[0], out var command))
            {
                System.Console.Error.WriteLine("Usage: ConsoleExample <command> [arguments]");
                foreach (var c in commands.Values.OrderBy(c => c.Attr.Name))
                    System.Console.Error.WriteLine("  {0} {1}", c.Attr.Name, c.Attr.Usage);
                return 2;
            }

            try
            {
                return (int)command.Method.Invoke(null, new object[] { args.Skip(1).ToArray() });
            }
            catch (TargetInvocationException e) when (e.InnerException is UsageException u)
            {
                System.Console.Error.WriteLine("Usage: ConsoleExample {0} {1}", command.Attr.Name, command.Attr.Usage);
                System.Console.Error.WriteLine(u.Message);
                return 2;
            }
        }

        /// <summary>
        /// Gives the argument at the index, or stops with a usage message.
        /// </summary>
        internal static string Arg(string[] args, int index, string name)
        {
            if (index >= args.Length)
                throw new UsageException("missing " + name);
            return args[index];
        }

        internal sealed class UsageException : Exception
        {
            public UsageException(string message)
                : base(message)
            {
            }
        }
    }
}
