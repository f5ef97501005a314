using Veldevik.Common.License;

namespace Veldevik.FormDesigner.WinForms.License
{
    /// <exclude/>
    public class FormDesignerWinFormsLicenseProvider : NetLicenseProvider
    {
        /// <summary>
        /// Gets product (not assembly) name of the original runtime.
        /// </summary>
        protected override string Product
        {
            // Fixed product name this provider reports. FormDesignerControl names this class in
            // its LicenseProvider attribute.
            get { return "Form Designer - WinForms"; }
        }

        /// <summary>
        /// Gets product kind.
        /// </summary>
        protected override LicenseKind LicenseKind
        {
            get { return LicenseKind.FormDesigner; }
        }
    }
}
