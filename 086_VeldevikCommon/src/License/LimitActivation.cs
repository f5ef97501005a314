/*
 * An activation: the licence is bound to the computer whose hardware id it carries.
 */
using System;
using System.Xml;

namespace Veldevik.Common.License
{
    public class LimitActivation : Limit
    {
        public LimitActivation(ExtendedLicense license, string name)
            : base(license, name)
        {
        }

        public string HardwareId { get; private set; }

        public bool IsActivated => !string.IsNullOrEmpty(HardwareId);

        public override void LoadFromXml(XmlNode node)
        {
            HardwareId = node["HardwareId"]?.InnerText;
        }

        public override bool Validate(Type type, object instance)
        {
            if (!IsActivated)
                return Fail("The license has not been activated");
            if (!string.Equals(HardwareId, MachineProfile.GetHardwareId(), StringComparison.OrdinalIgnoreCase))
                return Fail("The license was activated on another computer");
            return true;
        }
    }
}
