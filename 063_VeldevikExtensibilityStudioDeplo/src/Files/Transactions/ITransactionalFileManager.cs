using System.Text;

namespace Veldevik.ExtensibilityStudio.Deployment.Files.Transactions
{
    /// <summary>
    /// Writes files for the deployment tools so that a file is either fully replaced or left as it
    /// was.
    /// </summary>
    public interface ITransactionalFileManager
    {
        void WriteAllText(string path, string contents, Encoding encoding);
    }
}
