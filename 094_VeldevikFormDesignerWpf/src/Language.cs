using Veldevik.Common;

namespace Veldevik.FormDesigner.Wpf
{
    /// <summary>
    /// Value type for a programming language of the code-behind, compared by name and file extension.
    /// </summary>
    public class Language : ValueObject<Language>
    {
        private readonly string name;
        private readonly string extension;

        public Language(string name, string extension)
        {
            this.name = name;
            this.extension = extension;
        }

        public string Name => name;

        public string Extension => extension;

        protected override bool EqualsCore(Language other) =>
            name == other.name &&
                    extension == other.extension;

        protected override int GetHashCodeCore() => name.GetHashCode();

        public override string ToString() => name;
    }
}
