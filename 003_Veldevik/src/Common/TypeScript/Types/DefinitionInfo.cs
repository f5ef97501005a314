/*
 * Records where a symbol is defined: the file name and text span, the symbol's kind and name, and
 * the kind and name of the element that contains it. Values are stored as passed, without checks,
 * and exposed through get-only properties.
 */
namespace Veldevik.Common.TypeScript.Types
{
    public class DefinitionInfo
    {
        public DefinitionInfo(
            string fileName,
            TextSpan textSpan,
            ScriptElementKind kind,
            string name,
            ScriptElementKind containerKind,
            string containerName)
        {
            FileName = fileName;
            TextSpan = textSpan;
            Kind = kind;
            Name = name;
            ContainerKind = containerKind;
            ContainerName = containerName;
        }

        public string FileName { get; }

        public TextSpan TextSpan { get; }

        public ScriptElementKind Kind { get; }

        public string Name { get; }

        public ScriptElementKind ContainerKind { get; }

        public string ContainerName { get; }
    }
}
