/*
 * A condition a licence file sets (<Limit type="...">). LoadFromXml reads the limit's elements; Validate
 * checks it and, when it fails, sets the licence's InvalidReason.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Veldevik.Common.License
{
    public abstract class Limit
    {
        protected Limit(ExtendedLicense license, string name)
        {
            License = license;
            Name = name;
        }

        public ExtendedLicense License { get; }

        public string Name { get; }

        public abstract void LoadFromXml(XmlNode node);

        public abstract bool Validate(Type type, object instance);

        protected bool Fail(string reason)
        {
            License.InvalidReason = reason;
            return false;
        }

        protected static DateTime? ReadDate(XmlNode node, string name)
        {
            var element = node[name];
            if (element == null || string.IsNullOrWhiteSpace(element.InnerText))
                return null;
            return DateTime.Parse(element.InnerText, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
        }

        /// <summary>
        /// False when the clock stands before the last successful validation (it was set back).
        /// </summary>
        protected bool CheckClock()
        {
            var state = License.LicenseState;
            if (state != null && Utility.LocalNow < state.LastValidation)
                return Fail("The system clock has been set back");
            return true;
        }
    }
}
