/*
 * Stand-in for OmniSharp.Extensions.LanguageServer.Client.LanguageClientOptionsExtensions (package
 * OmniSharp.Extensions.LanguageClient, not served): the With... setters of the served
 * LanguageClientOptions that a caller uses. WithCapability puts a capability object into the
 * matching Supports<T> slot of the client capabilities sent with initialize.
 */
using System.Linq;
using System.Reflection;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;

namespace OmniSharp.Extensions.LanguageServer.Client
{
    public static class LanguageClientOptionsExtensions
    {
        public static LanguageClientOptions WithCapability(this LanguageClientOptions options, params ICapability[] capabilities)
        {
            var caps = options.ClientCapabilities;
            object[] groups = { caps.TextDocument, caps.Workspace, caps.Window, caps.General };
            foreach (var capability in capabilities)
            {
                var supportsType = typeof(Supports<>).MakeGenericType(capability.GetType());
                foreach (var group in groups.Where(x => x != null))
                {
                    var property = group.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(x => x.PropertyType == supportsType && x.CanWrite);
                    if (property == null)
                        continue;
                    property.SetValue(group, System.Activator.CreateInstance(supportsType, (bool?)true, capability));
                    break;
                }
            }

            return options;
        }

        public static LanguageClientOptions WithRootUri(this LanguageClientOptions options, DocumentUri rootUri)
        {
            options.RootUri = rootUri;
            return options;
        }

        public static LanguageClientOptions WithInitializationOptions(this LanguageClientOptions options, object initializationOptions)
        {
            options.InitializationOptions = initializationOptions;
            return options;
        }
    }
}
