/*
 * A subscription: valid until its EndDate.
 */
using System;
using System.Xml;

namespace Veldevik.Common.License
{
    public class LimitSubscription : Limit
    {
        public LimitSubscription(ExtendedLicense license, string name)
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
                return Fail("The subscription has expired");
            return true;
        }
    }
}
