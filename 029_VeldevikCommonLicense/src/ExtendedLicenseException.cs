namespace Veldevik.Common.License
{
    using System;

    /// <summary>
    /// The Extended License exception
    /// </summary>
    public class ExtendedLicenseException : Exception
    {
        /// <summary>
        /// Creates a new instance of the ExtendedLicenseException class
        /// </summary>
        /// <param name="message">The error message</param>
        public ExtendedLicenseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of the ExtendedLicenseException class
        /// </summary>
        /// <param name="message">The error message</param>
        /// <param name="innerException">The internal exception</param>
        public ExtendedLicenseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
