/*
 * Base of the products' licence providers (named by [LicenseProvider] on licensed classes). It grants a
 * licence only when ExtendedLicenseManager finds a licence file whose signature verifies with the product
 * key, whose limits hold and which names this provider's product.
 */
using System;
using System.ComponentModel;

namespace Veldevik.Common.License
{
    public abstract class NetLicenseProvider : LicenseProvider
    {
        /// <summary>
        /// Gets the product (not assembly) name the licence must name.
        /// </summary>
        protected abstract string Product { get; }

        /// <summary>
        /// Gets the product kind.
        /// </summary>
        protected abstract LicenseKind LicenseKind { get; }

        public override System.ComponentModel.License GetLicense(LicenseContext context, Type type, object instance,
            bool allowExceptions)
        {
            ExtendedLicense license = ExtendedLicenseManager.GetLicense(type, instance, LicenseConsts.PublicKey);
            bool valid = license.Validate();
            if (valid && !string.Equals(license.GetProperty("Product"), Product, StringComparison.OrdinalIgnoreCase))
            {
                license.InvalidReason = string.Format("The license is not a license of {0}", Product);
                valid = false;
            }

            if (valid)
                return new NetLicense(license, LicenseKind);
            if (allowExceptions)
                throw new LicenseException(type, instance, license.InvalidReason);
            return null;
        }

        private sealed class NetLicense : System.ComponentModel.License
        {
            private readonly ExtendedLicense license;

            public NetLicense(ExtendedLicense license, LicenseKind kind)
            {
                this.license = license;
                Kind = kind;
            }

            public LicenseKind Kind { get; }

            public override string LicenseKey => license.SerialNumber;

            public override void Dispose()
            {
            }
        }
    }
}
