/*
 * Produces default component names made of the type name plus a number, and accepts any name as
 * valid.
 */
using System;
using System.Diagnostics;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Veldevik.FormDesigner.WinForms
{
	public sealed class NameCreationService : INameCreationService
	{
		public string CreateName(IContainer container, Type type)
		{
			if (container == null)
				return null;

			// Tracks the lowest and highest numeric suffixes after the type name. A name whose
			// suffix does not parse, such as the bare type name, is only traced.
			int minUsed = Int32.MaxValue;
			int maxUsed = Int32.MinValue;
			int total = 0;

			string requestedTypeName = type.Name;
			foreach (Component obj in container.Components)
			{
				// Components of exactly this type count, as does any component whose name
				// starts with the requested type name.
				if (obj.GetType() == type || obj.Site.Name.StartsWith(requestedTypeName))
				{
					total++;
					string name = obj.Site.Name;
					if (name.StartsWith(requestedTypeName))
					{
						try
						{
							int val = Int32.Parse(name.Substring(requestedTypeName.Length));

							if (val < minUsed)
								minUsed = val;
							if (val > maxUsed)
								maxUsed = val;
						}
						catch (Exception e)
						{
							Trace.WriteLine(e.ToString());
						}
					}
				}
			}

			// For Button: no matches gives Button1; Button2 and Button3 give Button1; Button1 and
			// Button3 give Button4, leaving the gap unfilled. A lone Button named okButton leaves
			// minUsed at MaxValue, so it becomes 2 and Button1 results.
			if (total == 0)
			{
				return requestedTypeName + "1";
			}
			if (minUsed > 1)
			{
				if (minUsed == Int32.MaxValue)
				{
					minUsed = 2;
				}
				return requestedTypeName + (minUsed - 1).ToString();
			}
			return requestedTypeName + (maxUsed + 1).ToString();
		}

		public bool IsValidName(string name)
		{
			// Any name passes, and ValidateName never throws.
			return true;
		}

		public void ValidateName(string name)
		{
		}
	}
}
