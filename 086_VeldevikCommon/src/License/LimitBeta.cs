/*
 * A beta licence: valid until EndDate.
 */
using System;
using System.Xml;

namespace Veldevik.Common.License
{
    public class LimitBeta : Limit
    {
        public LimitBeta(ExtendedLicense license, string name)
            : base(license, name)
        {
        }

        public DateTime EndDate { get; private set; }

        public override void LoadFromXml(XmlNode node)
        {
            EndDate = ReadDate(node, "EndDate") ?? DateTime.MinValue;
        }

        public override bool Validate(Type type, object instance)
        {
            if (!CheckClock())
                return false;
            if (Utility.LocalNow > EndDate)
                return Fail("The beta period has expired");
            return true;
        }
    }
}
