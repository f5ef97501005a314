/*
 * Empty type with no state; instances carry only their type identity.
 */
namespace Veldevik.Common.TypeScript.Types
{
    public class CodeActionCommand
    {
        public CodeActionCommand()
        {
        }
    }
}
