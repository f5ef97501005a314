/*
 * Finds the members a type implements explicitly for an interface. Reflection reports these as
 * private, final instance members declared on the type itself. Methods and events are read
 * directly. Properties come from two sources: real PropertyInfo objects first, then synthetic ones
 * built from accessor methods named like "get_X" or "set_X" whose property name was not already
 * covered. PropertyAccessorType and the short-name helper are shared by the method filter and the
 * property builder, so the rule for spotting an accessor is the same in both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Veldevik.TsTypedefsGenerator.Core.TsModels
{
    internal static class ExplicitInterfaceImplementationsExtractor
    {
        private const string GetterPrefix = "get_";
        private const string SetterPrefix = "set_";

        /// <summary>
        /// Keeps private final methods that are not property getters or setters, so explicit
        /// property accessors are not reported a second time as plain methods.
        /// </summary>
        public static IEnumerable<MethodInfo> GetExplicitInterfaceImplementationMethods(Type type)
        {
            foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic))
            {
                string propertyName;

                if (method.IsFinal && method.IsPrivate && CheckIfMethodIsPropertyAccessor(method, out propertyName) == PropertyAccessorType.None)
                    yield return method;
            }
        }

        /// <summary>
        /// An event counts if either its add or its remove accessor is private and final; the
        /// continue keeps an event that matches both from being yielded twice.
        /// </summary>
        public static IEnumerable<EventInfo> GetExplicitInterfaceImplementationEvents(Type type)
        {
            foreach (var eventInfo in type.GetEvents(BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic))
            {
                if (eventInfo.AddMethod != null && eventInfo.AddMethod.IsFinal && eventInfo.AddMethod.IsPrivate)
                {
                    yield return eventInfo;
                    continue;
                }
                if (eventInfo.RemoveMethod != null && eventInfo.RemoveMethod.IsFinal && eventInfo.RemoveMethod.IsPrivate)
                {
                    yield return eventInfo;
                    continue;
                }
            }
        }

        public static IEnumerable<PropertyInfo> GetExplicitInterfaceImplementationProperties(Type type)
        {
            // ToArray runs the query once, so the same property list feeds both the first yields
            // and the name set below.
            var properties = GetExplicitInterfaceImplementationPropertiesFromProperties(type).ToArray();

            foreach (var property in properties)
                yield return property;

            // Names are cut to their last segment, so "Ns.IFoo.Count" is stored as "Count" to
            // match the names taken from accessor methods.
            var existingPropertyNames = new HashSet<string>(properties.Select(x => GetExplicitMethodImplShortName(x.Name)));

            foreach (var property in GetExplicitInterfaceImplementationPropertiesFromMethods(type, existingPropertyNames))
                yield return property;
        }

        /// <summary>
        /// Works on the short name, so "Ns.IFoo.get_Count" gives Getter with propertyName "Count";
        /// a name with neither prefix gives None and a null propertyName.
        /// </summary>
        private static PropertyAccessorType CheckIfMethodIsPropertyAccessor(MethodInfo info, out string propertyName)
        {
            var methodName = GetExplicitMethodImplShortName(info.Name);

            if (methodName.StartsWith(GetterPrefix, StringComparison.Ordinal))
            {
                propertyName = methodName.Substring(GetterPrefix.Length);
                return PropertyAccessorType.Getter;
            }
            else if (methodName.StartsWith(SetterPrefix, StringComparison.Ordinal))
            {
                propertyName = methodName.Substring(SetterPrefix.Length);
                return PropertyAccessorType.Setter;
            }

            propertyName = null;
            return PropertyAccessorType.None;
        }

        /// <summary>
        /// Keeps the text after the last dot, so "System.IDisposable.Dispose" becomes "Dispose"; a
        /// name with no dot is returned unchanged.
        /// </summary>
        private static string GetExplicitMethodImplShortName(string name)
        {
            var shortName = name;

            var dotIndex = shortName.LastIndexOf('.');
            if (dotIndex != -1)
                shortName = shortName.Substring(dotIndex + 1);
            return shortName;
        }

        private static IEnumerable<PropertyInfo> GetExplicitInterfaceImplementationPropertiesFromProperties(Type type)
        {
            foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic))
            {
                if (property.GetMethod != null && property.GetMethod.IsFinal && property.GetMethod.IsPrivate)
                {
                    yield return property;
                    continue;
                }
                if (property.SetMethod != null && property.SetMethod.IsFinal && property.SetMethod.IsPrivate)
                {
                    yield return property;
                    continue;
                }
            }
        }

        /// <summary>
        /// Collects getters first and setter names separately, because a setter may come before its
        /// getter in the method list; writability is only decided once every method has been seen.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetExplicitInterfaceImplementationPropertiesFromMethods(Type type, HashSet<string> existingPropertyNames)
        {
            var getters = new List<Tuple<MethodInfo, string>>();
            var setterNames = new HashSet<string>(StringComparer.Ordinal);

            foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic))
            {
                if (method.IsFinal && method.IsPrivate)
                {
                    string propertyName;

                    switch (CheckIfMethodIsPropertyAccessor(method, out propertyName))
                    {
                        case PropertyAccessorType.None:
                            continue;
                        case PropertyAccessorType.Getter:
                            // Skips getters whose property was already yielded from real
                            // PropertyInfo, so the same property is not reported twice.
                            if (existingPropertyNames.Contains(propertyName))
                                continue;
                            getters.Add(Tuple.Create(method, propertyName));
                            continue;
                        case PropertyAccessorType.Setter:
                            setterNames.Add(propertyName);
                            continue;
                    }
                }
            }

            // Only getters produce properties: the type comes from the getter's return type, and
            // CanWrite is true when a setter with the same short name exists. A setter with no
            // matching getter yields nothing.
            foreach (var getter in getters)
            {
                yield return new ExplicitMethodImplPropertyInfo(type, getter.Item2, getter.Item1.ReturnType, setterNames.Contains(getter.Item2));
            }
        }

        private enum PropertyAccessorType
        {
            None,
            Getter,
            Setter
        }

        /// <summary>
        /// Stands in for a property rebuilt from accessor methods, holding only the values worked
        /// out by the extractor.
        /// </summary>
        private class ExplicitMethodImplPropertyInfo : FakePropertyInfo
        {
            private readonly Type declaringType;
            private readonly string name;
            private readonly Type propertyType;
            private readonly bool canWrite;

            public ExplicitMethodImplPropertyInfo(Type declaringType, string name, Type propertyType, bool canWrite)
            {
                this.declaringType = declaringType;
                this.name = name;
                this.propertyType = propertyType;
                this.canWrite = canWrite;
            }

            public override Type PropertyType => this.propertyType;

            public override bool CanWrite => this.canWrite;

            public override string Name => this.name;

            public override Type DeclaringType => this.declaringType;

            public override bool IsStatic => false;
        }
    }
}
