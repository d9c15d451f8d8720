/*
 * A user control defined in XAML; the code-behind only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SearchAnimationControl
{
	public partial class SearchAnimationUserControl : UserControl
	{
		public SearchAnimationUserControl()
		{
			this.InitializeComponent();
		}
	}
}
