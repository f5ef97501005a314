/*
 * Holds the fixed RSA public key that LicenseActivator.ActivateLicense assigns to each license it
 * activates, so the license's signature can be checked later.
 */
namespace Veldevik.Common.License
{
    /// <summary>
    /// Provides usefull constants.
    /// </summary>
    internal class LicenseConsts
    {
        /// <summary>
        /// Kept in RSAKeyValue XML form because ExtendedLicense loads it with RSA.FromXmlString
        /// before checking a signed license document.
        /// </summary>
        public const string PublicKey = @"<RSAKeyValue><Modulus>8r/AW2qUM9OasNXax6+mN5xv7U6UZybE1v+Z1oKZYn5ZjzMLL9UJ+2V5MVG6h6Z/fnyKZonmNeCra9zWX8C5skGWTZn+1olVA6fNOGyi++yU4T0U3yNnXH5TNeDQVx6T6smkbN9F2xFyBRBWuUjgeR5VNJbIR+IChspoay4NDM/r+QCHVO9BJ3g9+XGKvi7fh0fAZFQCCytYcAFEEbnW3bSfQJu7WMKuMeUxihI3qCQI+nM1Dz807Zw/Gyt2lu7Da6fMCxfXni43882d/qvcOlxlytqoOhokwJ4Gmvh+SD+69BiZudAOZxzYuE1hCXzolPLQYUgHBmjwADl4wuXt1Q==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    }
}
