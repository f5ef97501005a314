/*
 * A trial: valid until EndDate, or for Days days from the first use this computer recorded.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Veldevik.Common.License
{
    public class LimitTrial : Limit
    {
        private DateTime? endDate;

        private int days;

        public LimitTrial(ExtendedLicense license, string name)
            : base(license, name)
        {
        }

        /// <summary>
        /// The last moment the trial is valid.
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                if (endDate.HasValue)
                    return endDate.Value;
                var state = License.LicenseState;
                DateTime firstUse = state != null ? state.FirstUse : Utility.LocalNow;
                return firstUse.AddDays(days);
            }
        }

        public override void LoadFromXml(XmlNode node)
        {
            endDate = ReadDate(node, "EndDate");
            if (node["Days"] != null)
                days = int.Parse(node["Days"].InnerText, CultureInfo.InvariantCulture);
        }

        public override bool Validate(Type type, object instance)
        {
            if (!CheckClock())
                return false;
            if (Utility.LocalNow > EndDate)
                return Fail("The trial period has expired");
            return true;
        }
    }
}
