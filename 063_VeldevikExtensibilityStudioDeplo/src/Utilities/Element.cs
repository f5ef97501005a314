namespace Veldevik.ExtensibilityStudio.Deployment.Utilities
{
	/// <summary>
	/// A run of lines holding one element: Start is the index of its first line, Count the number
	/// of lines it spans.
	/// </summary>
	public class Element
	{
		public Element(int start, int count)
		{
			Start = start;
			Count = count;
		}

		public int Start { get; }
		public int Count { get; }
	}
}
