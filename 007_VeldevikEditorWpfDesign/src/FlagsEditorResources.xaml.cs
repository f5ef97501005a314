using System.Windows;
using System.Windows.Controls;

namespace Veldevik.Editor.Wpf.Design
{
	/// <summary>
	/// Resources for <see cref="FlagsEditor"/>
	/// </summary>
	public partial class FlagsEditorResources : ResourceDictionary
	{
		public FlagsEditorResources()
		{
			// Loads the templates from the XAML; without it the dictionary stays empty.
			this.InitializeComponent();
		}
	}
}
