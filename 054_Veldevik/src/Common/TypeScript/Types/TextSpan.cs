/*
 * Immutable start-and-length range of text positions, with a derived end, an inclusive containment
 * test and a conversion from a script object.
 */
namespace Veldevik.Common.TypeScript.Types {
    public class TextSpan
    {
        public TextSpan(int start, int length)
        {
            Start = start;
            Length = length;
        }

        public int Start { get; }

        public int Length { get; }

        public int End => Start + Length;

        /// <summary>
        /// Reads the start and length members off a script object, and both must convert to int or
        /// the dynamic cast throws at runtime.
        /// </summary>
        public static TextSpan FromJs(dynamic o)
        {
            return new TextSpan((int)o.start, (int)o.length);
        }

        public bool Contains(int pos)
        {
            // Both ends are inclusive: for Start 4 and Length 3, End is 7 and positions 4 through
            // 7 match, so an empty span still contains its own start.
            return pos >= Start && pos <= End;
        }

        public override string ToString()
        {
            return Start + " - " + End;
        }
    }
}
