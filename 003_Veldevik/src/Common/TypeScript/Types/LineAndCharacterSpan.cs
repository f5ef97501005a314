/*
 * Holds a start position and a length, and builds one from a dynamic object by reading its start
 * and length members.
 */
namespace Veldevik.Common.TypeScript.Types
{
    public class LineAndCharacterSpan
    {
		public LineAndCharacterSpan(LineAndCharacter start, int length)
		{
			Start = start;
			Length = length;
		}

        public LineAndCharacter Start { get; }

        public int Length { get; }

		public static LineAndCharacterSpan FromJs(dynamic o)
		{
			return new LineAndCharacterSpan(LineAndCharacter.FromJs(o.start), (int)o.length);
		}
    }
}
