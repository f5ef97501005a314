namespace Veldevik.Editor.Common
{
    /// <summary>
    /// Stores data of the Form node.
    /// </summary>
    public class FormNodeData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormNodeData"/> class.
        /// </summary>
        /// <param name="formId">Id of the parent form.</param>
        /// <param name="fileName">Node file name.</param>
        /// <param name="openMode">Open mode.</param>
        public FormNodeData(string formId, string fileName, FormOpenMode openMode)
        {
            // The setters are private, so a node's data is replaced as a whole rather than changed
            // in place.
            FormId = formId;
            FileName = fileName;
            OpenMode = openMode;
        }

        /// <summary>
        /// Gets the file name.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Gets the id of the parent form.
        /// </summary>
        public string FormId { get; private set; }

        /// <summary>
        /// Gets the open mode.
        /// </summary>
        public FormOpenMode OpenMode { get; private set; }
    }
}
