/*
 * Base of types compared by value: derived types say what equality and the hash code rest on.
 */
namespace Veldevik.Common
{
    public abstract class ValueObject<T> where T : ValueObject<T>
    {
        protected abstract bool EqualsCore(T other);

        protected abstract int GetHashCodeCore();

        public override bool Equals(object obj)
        {
            var other = obj as T;
            if (ReferenceEquals(other, null))
                return false;
            return EqualsCore(other);
        }

        public override int GetHashCode() => GetHashCodeCore();
    }
}
