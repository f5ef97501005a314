namespace Veldevik.Common.TypeScript.Helpers
{
	/// <summary>
	/// A string value with a type of its own; two wrappers of one type are equal when their values are.
	/// </summary>
	public abstract class StringWrapper
	{
		protected StringWrapper(string value)
		{
			Value = value;
		}

		public string Value { get; }

		public override bool Equals(object obj)
		{
			return obj is StringWrapper other && other.GetType() == GetType() && other.Value == Value;
		}

		public override int GetHashCode()
		{
			return Value == null ? 0 : Value.GetHashCode();
		}

		public override string ToString()
		{
			return Value;
		}

		public static bool operator ==(StringWrapper left, StringWrapper right)
		{
			return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
		}

		public static bool operator !=(StringWrapper left, StringWrapper right)
		{
			return !(left == right);
		}
	}
}
