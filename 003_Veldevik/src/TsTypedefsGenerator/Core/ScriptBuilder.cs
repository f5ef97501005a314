using System;
using System.Text;

namespace Veldevik.TsTypedefsGenerator.Core
{
	/// <summary>
	/// Builds declaration text line by line at the current indentation.
	/// </summary>
	public class ScriptBuilder
	{
		private readonly StringBuilder sb = new StringBuilder();
		private readonly string indentation;
		private int level;

		public ScriptBuilder(string indentation = "    ")
		{
			this.indentation = indentation;
		}

		public IndentationLevelScope IncreaseIndentation()
		{
			level++;
			return new IndentationLevelScope(this);
		}

		internal void DecreaseIndentation(IndentationLevelScope scope)
		{
			if (level == 0)
				throw new InvalidOperationException("Indentation is already at the outermost level.");
			level--;
		}

		public ScriptBuilder AppendLineIndented(string line)
		{
			for (int i = 0; i < level; i++)
				sb.Append(indentation);
			sb.Append(line).Append('\n');
			return this;
		}

		public ScriptBuilder AppendLine()
		{
			sb.Append('\n');
			return this;
		}

		public override string ToString()
		{
			return sb.ToString();
		}
	}
}
