/*
 * Extension methods that walk the WPF visual tree. The downward searches are depth-first and test
 * each child before its own descendants. GetParent walks up through VisualTreeHelper.GetParent,
 * starting with the element itself, until it finds an element of the type.
 */
namespace BeamEC2.WPF.Extensions;

public static class VisualTreeHelpers
{
	public static T? GetFirstChildByType<T>(this DependencyObject? @this) where T : DependencyObject
	{
		for (var i = 0; i < VisualTreeHelper.GetChildrenCount(@this); i++)
		{
			var child = VisualTreeHelper.GetChild(@this, i);
			if (child is not T typedChild)
			{
				typedChild = GetFirstChildByType<T>(child);
			}
			if (typedChild is not null)
			{
				return typedChild;
			}
		}

		return null;
	}

	/// <summary>
	/// Lazily yields every matching descendant in depth-first pre-order, including matches nested
	/// inside other matches. FindVisualChild takes only the first of these, or returns null.
	/// </summary>
	public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject? @this) where T : DependencyObject
	{
		if (@this != null)
		{
			for (var i = 0; i < VisualTreeHelper.GetChildrenCount(@this); i++)
			{
				var child = VisualTreeHelper.GetChild(@this, i);
				if (child != null && child is T)
				{
					yield return (T)child;
				}

				foreach (T childOfChild in FindVisualChildren<T>(child))
				{
					yield return childOfChild;
				}
			}
		}
	}

	public static childItem? FindVisualChild<childItem>(this DependencyObject? @this) where childItem : DependencyObject
	{
		foreach (var child in @this.FindVisualChildren<childItem>())
		{
			return child;
		}

		return null;
	}

	public static T? GetParent<T>(this DependencyObject? @this) where T : class
	{
		while (@this != null && @this is not T)
		{
			@this = VisualTreeHelper.GetParent(@this);
		}

		return @this as T;
	}
}
