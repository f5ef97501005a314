/*
 * A named value a licence file carries (an element of the licence other than its serial number and limits).
 */
namespace Veldevik.Common.License
{
    public class Property
    {
        public Property(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }
}
