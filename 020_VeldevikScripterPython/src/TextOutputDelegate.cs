/*
 * Receives the text a script writes to sys.stdout and sys.stderr.
 */
namespace Veldevik.Scripter.Python
{
    public delegate void TextOutputDelegate(string value);
}
