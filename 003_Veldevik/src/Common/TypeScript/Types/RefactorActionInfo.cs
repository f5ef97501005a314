/*
 * Immutable name-and-description pair for one refactoring action; neither argument is checked for
 * null.
 */
namespace Veldevik.Common.TypeScript.Types
{
    public class RefactorActionInfo
    {
        public RefactorActionInfo(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }

        public string Description { get; }
    }
}
