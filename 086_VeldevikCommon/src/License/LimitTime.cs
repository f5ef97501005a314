/*
 * A licence valid between StartDate and EndDate.
 */
using System;
using System.Xml;

namespace Veldevik.Common.License
{
    public class LimitTime : Limit
    {
        public LimitTime(ExtendedLicense license, string name)
            : base(license, name)
        {
        }

        public DateTime StartDate { get; private set; }

        public DateTime EndDate { get; private set; }

        public override void LoadFromXml(XmlNode node)
        {
            StartDate = ReadDate(node, "StartDate") ?? DateTime.MinValue;
            EndDate = ReadDate(node, "EndDate") ?? DateTime.MinValue;
        }

        public override bool Validate(Type type, object instance)
        {
            if (!CheckClock())
                return false;
            DateTime now = Utility.LocalNow;
            if (now < StartDate)
                return Fail("The license is not valid yet");
            if (now > EndDate)
                return Fail("The license has expired");
            return true;
        }
    }
}
