/*
 * Immutable start and length span with a derived End, which can be built from a script object
 * through FromJs.
 */
using Veldevik.Common.TypeScript.Helpers;

namespace Veldevik.Common.TypeScript.Types;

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

    public static TextSpan FromJs(dynamic o)
    {
        int start = (int)o.start;
        int length = (int)o.length;

        return new TextSpan(start, length);
    }

    public bool Contains(int pos)
    {
        // The check is inclusive at both ends. For example, span (5,3) has End 8 and contains
        // positions 5 through 8.
        return pos >= Start && pos <= End;
    }

    public override string ToString()
    {
        return Start + " - " + End;
    }
}
