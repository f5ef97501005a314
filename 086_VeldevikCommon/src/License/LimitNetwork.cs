/*
 * A network licence: each validation must be confirmed by the licence server (HeartBeat).
 */
using System;
using System.Xml;

namespace Veldevik.Common.License
{
    public class LimitNetwork : Limit
    {
        public LimitNetwork(ExtendedLicense license, string name)
            : base(license, name)
        {
        }

        public override void LoadFromXml(XmlNode node)
        {
        }

        public override bool Validate(Type type, object instance)
        {
            try
            {
                License.HeartBeat();
                return true;
            }
            catch (ExtendedLicenseException ex)
            {
                return Fail(ex.Message);
            }
        }
    }
}
