// Stand-in for Visual Studio's Microsoft.Windows.Design.Metadata (WPF designer extensibility, not on
// NuGet): the attribute table a design assembly gives the designer (IProvideAttributeTable), built
// with AttributeTableBuilder. Callbacks run when the table is read for their type, as the designer
// does when it asks for a type's metadata.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Windows.Design.Metadata
{
    public interface IProvideAttributeTable
    {
        AttributeTable AttributeTable { get; }
    }

    public delegate void AttributeCallback(AttributeCallbackBuilder builder);

    /// <summary>
    /// Given to a callback: adds attributes to the callback's type or its members.
    /// </summary>
    public sealed class AttributeCallbackBuilder
    {
        private readonly AttributeTable table;

        internal AttributeCallbackBuilder(AttributeTable table, Type callbackType)
        {
            this.table = table;
            CallbackType = callbackType;
        }

        public Type CallbackType { get; }

        public void AddCustomAttributes(params Attribute[] attributes)
        {
            table.Add(CallbackType, null, attributes);
        }

        public void AddCustomAttributes(string memberName, params Attribute[] attributes)
        {
            table.Add(CallbackType, memberName, attributes);
        }
    }

    public class AttributeTableBuilder
    {
        private readonly List<(Type Type, string MemberName, Attribute[] Attributes)> attributes = new List<(Type, string, Attribute[])>();
        private readonly List<(Type Type, AttributeCallback Callback)> callbacks = new List<(Type, AttributeCallback)>();

        public void AddCallback(Type type, AttributeCallback callback)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            callbacks.Add((type, callback));
        }

        public void AddCustomAttributes(Type type, params Attribute[] attributes)
        {
            AddCustomAttributes(type, null, attributes);
        }

        public void AddCustomAttributes(Type ownerType, string memberName, params Attribute[] attributes)
        {
            if (ownerType == null)
                throw new ArgumentNullException(nameof(ownerType));
            this.attributes.Add((ownerType, memberName, attributes));
        }

        public AttributeTable CreateTable()
        {
            var table = new AttributeTable(callbacks.ToList());
            foreach (var (type, memberName, list) in attributes)
                table.Add(type, memberName, list);
            return table;
        }
    }

    /// <summary>
    /// The attributes of the types and members a design assembly describes.
    /// </summary>
    public sealed class AttributeTable
    {
        private readonly Dictionary<(Type, string), List<Attribute>> attributes = new Dictionary<(Type, string), List<Attribute>>();
        private readonly List<(Type Type, AttributeCallback Callback)> pendingCallbacks;

        internal AttributeTable(List<(Type Type, AttributeCallback Callback)> callbacks)
        {
            pendingCallbacks = callbacks;
        }

        public IEnumerable<Type> AttributedTypes
        {
            get
            {
                RunCallbacks(null);
                return attributes.Keys.Select(x => x.Item1).Distinct().ToList();
            }
        }

        public IEnumerable<Attribute> GetCustomAttributes(Type type)
        {
            return GetCustomAttributes(type, null);
        }

        public IEnumerable<Attribute> GetCustomAttributes(Type ownerType, string memberName)
        {
            RunCallbacks(ownerType);
            return attributes.TryGetValue((ownerType, memberName), out var list) ? list.ToArray() : Array.Empty<Attribute>();
        }

        internal void Add(Type type, string memberName, Attribute[] list)
        {
            if (!attributes.TryGetValue((type, memberName), out var existing))
                attributes.Add((type, memberName), existing = new List<Attribute>());
            existing.AddRange(list ?? Array.Empty<Attribute>());
        }

        /// <summary>
        /// Runs the callbacks registered for the type (all of them for null), once each.
        /// </summary>
        private void RunCallbacks(Type type)
        {
            var due = pendingCallbacks.Where(x => type == null || x.Type == type).ToList();
            foreach (var item in due)
            {
                pendingCallbacks.Remove(item);
                item.Callback(new AttributeCallbackBuilder(this, item.Type));
            }
        }
    }
}
