/*
 * Receives the text a script writes to its standard output.
 */
namespace Veldevik.Scripter.IronPython
{
    public delegate void TextOutputDelegate(string value);
}
