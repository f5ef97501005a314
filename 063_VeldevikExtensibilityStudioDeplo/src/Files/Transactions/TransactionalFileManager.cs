using System.IO;
using System.Text;

namespace Veldevik.ExtensibilityStudio.Deployment.Files.Transactions
{
    /// <summary>
    /// Writes the new contents to a temporary file beside the target and then moves it over the
    /// target, so a failed write never leaves a half-written file behind.
    /// </summary>
    public class TransactionalFileManager : ITransactionalFileManager
    {
        public void WriteAllText(string path, string contents, Encoding encoding)
        {
            string tempPath = path + ".tmp";
            try
            {
                File.WriteAllText(tempPath, contents, encoding);
                File.Move(tempPath, path, true);
            }
            finally
            {
                if (File.Exists(tempPath))
                    File.Delete(tempPath);
            }
        }
    }
}
