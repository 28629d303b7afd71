/*
 * Walks the visual tree depth first and returns the descendants of type T in tree order. A match
 * is not searched further, so a T nested inside another T is left out. A null start gives an empty
 * list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace QuaveBex
{
	public static class ControlUtils
	{
		public static IEnumerable<T> GetChildrenOfType<T>(this DependencyObject depObj)
			where T : DependencyObject
		{
			var children = new List<T>();
			if (depObj == null) return children;
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
				if (child is T)
					children.Add(child as T);
				else
				{
					IEnumerable<T> childrenOfChild = GetChildrenOfType<T>(child);
					children.AddRange(childrenOfChild);
				}
			}

			return children;
		}
	}
}
