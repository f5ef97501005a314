using Veldevik.Common.License;

namespace Veldevik.FormDesigner.Wpf.License
{
    /// <exclude/>
    public class FormDesignerWpfLicenseProvider : NetLicenseProvider
    {
        /// <summary>
        /// Gets product (not assembly) name of the original runtime. FormDesignerControl names this class in
        /// its LicenseProvider attribute.
        /// </summary>
        protected override string Product
        {
            get { return "Form Designer - WPF"; }
        }

        protected override LicenseKind LicenseKind
        {
            get { return LicenseKind.FormDesigner; }
        }
    }
}
