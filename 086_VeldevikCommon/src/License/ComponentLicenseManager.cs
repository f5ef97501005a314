/*
 * Entry point of the licensed classes: ValidateLicense asks the provider named by the class's
 * [LicenseProvider] attribute for a licence and throws LicenseException (carrying the licence's
 * InvalidReason) when none is granted, so an invalid licence stops construction.
 */
using System;
using System.ComponentModel;

namespace Veldevik.Common.License
{
    public static class ComponentLicenseManager
    {
        public static void ValidateLicense(Type type, object instance)
        {
            var attribute = (LicenseProviderAttribute)Attribute.GetCustomAttribute(type, typeof(LicenseProviderAttribute), true);
            if (attribute?.LicenseProvider == null)
                throw new LicenseException(type, instance, "The type has no license provider");

            var provider = (LicenseProvider)Activator.CreateInstance(attribute.LicenseProvider);
            using (var license = provider.GetLicense(LicenseManager.CurrentContext, type, instance, true))
            {
                if (license == null)
                    throw new LicenseException(type, instance, "No license was granted");
            }
        }
    }
}
