/*
 * Holds a language as an immutable name and file-extension pair. Two instances are equal only when
 * both values match. The hash uses only the name, which stays consistent with that equality.
 */
using Veldevik.Common;

namespace Veldevik.FormDesigner.WinForms
{
    public class Language : ValueObject<Language>
    {
        private readonly  string name;
        private readonly  string extension;

        public Language(string name, string extension)
        {
            this.name = name;
            this.extension = extension;
        }

        public string Name => name;

        public  string Extension => extension;

        protected override bool EqualsCore(Language other) =>
            name == other.name &&
                    extension == other.extension;

        protected override int GetHashCodeCore() => name.GetHashCode();
    }
}
