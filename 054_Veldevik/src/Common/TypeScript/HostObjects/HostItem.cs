/*
 * Abstract base that holds a host item's script-visible name and exposure options, both set only
 * by the constructor, with options defaulting to GlobalMembers.
 */
namespace Veldevik.Common.TypeScript.HostObjects {
    public abstract class HostItem {
        protected HostItem(string name, HostItemOptions options = HostItemOptions.GlobalMembers) {
            Name = name;
            Options = options;
        }

        public string Name { get; private set; }

        public HostItemOptions Options { get; private set; }
    }
}
