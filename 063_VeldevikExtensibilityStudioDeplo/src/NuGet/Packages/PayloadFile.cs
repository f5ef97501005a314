/*
 * Names a payload file by group and file name. The shared Empty instance instead has IsEmpty true
 * and both names null.
 */
namespace Veldevik.ExtensibilityStudio.Deployment.NuGet.Packages
{
    public class PayloadFile
    {
        public static readonly PayloadFile Empty = new PayloadFile(true);

        private PayloadFile(bool isEmpty)
        {
            IsEmpty = isEmpty;
        }

        /// <summary>
        /// Instances built here always have IsEmpty false.
        /// </summary>
        public PayloadFile(string groupName, string fileName)
        {
            GroupName = groupName;
            FileName = fileName;
        }

        public string GroupName { get; }
        public string FileName { get; }
        public bool IsEmpty { get; }
    }
}
