using System.Collections;
using BeamEC2.WPF.Helpers;

namespace BeamEC2.WPF.Extensions;

public static class ListExtensions
{
	/// <summary>
	/// True only when elements is non-empty and every element is in source; null or empty gives
	/// false.
	/// </summary>
	public static bool Contains<T>(this ICollection<T> source, IEnumerable<T> elements)
	{
		if (elements == null)
			return false;

		if (!elements.Any())
			return false;

		var result = true;

		foreach (var element in elements)
			if (!source.Contains(element))
				result = false;

		return result;
	}

	public static void MoveUp<T>(this IList<T> list, T item)
	{
		var index = list.IndexOf(item);
		list.MoveUp(index);
	}

	public static void MoveDown<T>(this IList<T> list, T item)
	{
		var index = list.IndexOf(item);
		list.MoveDown(index);
	}

	/// <summary>
	/// Swaps with the previous element; index must be from 1 to Count-1.
	/// </summary>
	public static void MoveUp<T>(this IList<T> list, int index)
	{
		var item = list[index - 1];
		list[index - 1] = list[index];
		list[index] = item;
	}

	/// <summary>
	/// Swaps with the next element; index must be from 0 to Count-2.
	/// </summary>
	public static void MoveDown<T>(this IList<T> list, int index)
	{
		var item = list[index + 1];
		list[index + 1] = list[index];
		list[index] = item;
	}

	public static IEnumerable<DataPoint> ZeroPositiveValues(this IEnumerable<DataPoint> points)
	{
		// from the enumerable of points, return a new enumerable where all points with a positive y value
		// are set to 0. This effect is useful for plotting multiple surfaces on a graph, where one axis
		// is completely ignored.

		return points.Select(p => new DataPoint(p.X, Math.Min(0, p.Y)));
	}

	public static IEnumerable<DataPoint> ZeroNegativeValues(this IEnumerable<DataPoint> points)
	{
		// from the enumerable of points, return a new enumerable where all points with a negative y value
		// are set to 0. This effect is useful for plotting multiple surfaces on a graph, where one axis
		// is completely ignored.
		
		return points.Select(p => new DataPoint(p.X, Math.Max(0, p.Y)));
	}

	/// <summary>
	/// Collapses runs of consecutive points whose X step is under 1 and whose Y is equal, keeping
	/// the middle point of each run.
	/// </summary>
	public static IEnumerable<DataPoint> FilterDuplicateValues(this IEnumerable<DataPoint> points)
	{
		var dupListList = new List<List<DataPoint>>();
		var listPoints = points.ToList();
		for (var i = 0; i < listPoints.Count - 1; i++)
		{
			var firstPoint = listPoints[i];
			var nextPoint = listPoints[i + 1];
			var dubList = new List<DataPoint>();
			// The i + 2 bound keeps the last point out of every run.
			while (nextPoint.X - firstPoint.X < 1 && nextPoint.Y == firstPoint.Y && i + 2 < listPoints.Count)
			{
				dubList.Add(firstPoint);
				dubList.Add(nextPoint);
				i++;
				firstPoint = listPoints[i];
				nextPoint = listPoints[i + 1];
			}

			if (dubList.Count > 0)
			{
				dupListList.Add(dubList.Distinct().ToList());
			}
		}

		foreach (var dupList in dupListList)
		{
			// Removes points from the front and back alternately until one remains: A,B,C,D,E
			// keeps C, and A,B,C,D also keeps C.
			while (dupList.Count > 1)
			{
				var firstPoint = dupList[0];
				listPoints.Remove(firstPoint);
				dupList.Remove(firstPoint);
				if (dupList.Count <= 1)
					break;
				var lastPoint = dupList[^1];
				listPoints.Remove(lastPoint);
				dupList.Remove(lastPoint);
			}
		}

		return listPoints;
	}

	public static List<DataPoint> FilterPositiveValues(this IEnumerable<DataPoint> list)
	{
		// This workaround is to prevent plotting noise close to zero on axis where we expect only positive reactions.

		var listDataPoints = new List<DataPoint>(list);
		var resList = new List<DataPoint>(list);

		// Tests read the unmodified copy, so earlier NaNs don't affect later tests, and only the
		// first point of each non-negative run keeps its value. Y = -2,1,3,0,-1 becomes
		// -2,1,NaN,NaN,-1.
		for (var i = 1; i < resList.Count; i++)
		{
			if (listDataPoints[i - 1].Y >= 0 && listDataPoints[i].Y >= 0)
			{
				var point = resList[i];
				resList[i] = new DataPoint(point.X, double.NaN);
			}
		}

		return resList;
	}

	public static List<DataPoint> FilterNegativeValues(this IEnumerable<DataPoint> list)
	{
		// This workaround is to prevent plotting noise close to zero on axis where we expect only negative reactions.

		var listDataPoints = new List<DataPoint>(list);
		var resList = new List<DataPoint>(list);

		for (var i = 1; i < resList.Count; i++)
		{
			if (listDataPoints[i - 1].Y <= 0 && listDataPoints[i].Y <= 0)
			{
				var point = resList[i];
				resList[i] = new DataPoint(point.X, double.NaN);
			}
		}

		return resList;
	}
}
