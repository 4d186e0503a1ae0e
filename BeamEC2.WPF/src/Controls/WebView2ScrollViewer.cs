/*
 * Passes the viewer's own key handling by when the event came from a hosted WebView2, so the
 * viewer does not act on those keys.
 */
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Web.WebView2.Wpf;

namespace BeamEC2.WPF.Controls;
public class WebView2ScrollViewer : ScrollViewer
{
	protected override void OnKeyDown(KeyEventArgs e)
	{
		if (e.OriginalSource is not WebView2)
		{
			base.OnKeyDown(e);
		}

	}
	protected override void OnPreviewKeyDown(KeyEventArgs e)
	{
		if (e.OriginalSource is not WebView2)
		{
			base.OnPreviewKeyDown(e);
		}
	}
}
