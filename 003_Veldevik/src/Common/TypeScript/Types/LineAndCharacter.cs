/*
 * Holds a line and character position, built directly or from a dynamic object.
 */
namespace Veldevik.Common.TypeScript.Types
{
    public class LineAndCharacter
    {
        public LineAndCharacter(int line, int character)
        {
            Line = line;
            Character = character;
        }

        public int Line { get; }

        public int Character { get; }

        /// <summary>
        /// o must expose line and character members convertible to int, or the run-time binder
        /// throws.
        /// </summary>
        public static LineAndCharacter FromJs(object o)
        {
            return new LineAndCharacter(
                (int)((dynamic)o).line,
                (int)((dynamic)o).character
                );
        }

        public override string ToString()
        {
            return Line.ToString() + ';' + Character.ToString();
        }
    }
}
