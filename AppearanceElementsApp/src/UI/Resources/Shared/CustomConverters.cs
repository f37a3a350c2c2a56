/*
 * Binding converters that turn view-model values into display values for XAML views. The classes
 * share no state, and none of them holds state between calls. The most involved one treats each
 * visible Syncfusion grid column's mapping name as a dotted property path. It resolves that path
 * on a composite result by reflection, filters the columns, and builds header/value pairs with
 * numbers formatted in the binding culture. Only IntAdder inverts its conversion; the other
 * ConvertBack methods either throw or return the parsed parameter.
 */
using Jalsavo.DataVault.Entities.Business.Measurements;
using Syncfusion.UI.Xaml.Grid;
using AppearanceElementsApp.Models.Aesthetix;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Text.RegularExpressions;
using AppearanceElementsApp.Models.Enums;

namespace AppearanceElementsApp.UI.Resources.Shared;
public class PixelCoordToClampedImageCoordConverter : IMultiValueConverter
{
	/// <summary>
	/// Expects coordinate (double), image size (int), viewport size (double), zoom (double) and an
	/// optional pan (double); if any of the first four has the wrong type, the result is 0.0. The
	/// coordinate is scaled from image to viewport space, shifted by pan, then clamped to [0,
	/// viewportDim - zoom]. For example, coord 50, image 200, viewport 400, zoom 100 and pan 10
	/// give 0.25*400+10 = 110. Coord 200 would give 410, which is clamped to 300.
	/// </summary>
	public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
	{
		if (values.Length < 4 || values[0] is not double coord || values[1] is not int imageDim || values[2] is not double viewportDim || values[3] is not double zoom) return 0.0;
		double pan = values.Length >= 5 && values[4] is double panVal ? panVal : 0.0;
		// A zero image size gives 0.0 without adding pan, which avoids dividing by zero.
		double scaled = imageDim == 0 ? 0.0 : (coord / imageDim) * viewportDim + pan;
		return Math.Max(0.0, Math.Min(scaled, Math.Max(0.0, viewportDim - zoom)));
	}
	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();
}
public class DraggableColumnsConverter : IValueConverter
{
	/// <summary>
	/// Returns null when the value is not a GridColumn sequence; otherwise it returns a new list of
	/// only the columns that allow dragging.
	/// </summary>
	public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => (value as IEnumerable<GridColumn>)?.Where(column => column.AllowDragging).ToList();
	public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();
}
public class CompositeResultToKeyValuePairsConverter : IMultiValueConverter
{
	/// <summary>
	/// Parses the first bracketed digit run, so "Items[3]" gives 3; throws ArgumentException when
	/// no such run parses.
	/// </summary>
	private static int ExtractIndex(string input) => Regex.Match(input, @"\[(\d+)\]") is { Success: true } match && int.TryParse(match.Groups[1].Value, out var index) ? index : throw new ArgumentException("Input string does not contain a valid index.");
	/// <summary>
	/// Strips only a trailing "[digits]", so "Items[3]" becomes "Items" and "Name" is returned
	/// unchanged.
	/// </summary>
	private static string ExtractString(string input) => Regex.Match(input, @"^(.*)\[\d+\]$") is { Success: true } match ? match.Groups[1].Value : input;

	/// <summary>
	/// values[0] is the result object and values[1] is the grid's Columns collection. The result
	/// maps column header text to a value, with int formatted as F0 and float or double as F2 in
	/// the binding culture.
	/// </summary>
	public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
	{
		if (values == null || values[0] == null)
			return null;

		var compositeResult = values[0];
		var visibleColumns = values[1] as Columns;
		var visibleMappingNames = visibleColumns?.Select(c => c.MappingName).ToList();
		// An errored AesthetixCompositeResult makes empty properties show "-" instead of being
		// dropped.
		var failed = (compositeResult as AesthetixCompositeResult)?.HasError ?? false;

		var relevantProperties = GetRelevantProperties(compositeResult, visibleMappingNames, failed);

		var keyValuePairs = new List<KeyValuePair<string, object>>();

		foreach (var (mappingName, value) in relevantProperties)
		{
			if (value == null || visibleColumns == null) continue;

			var column = visibleColumns.FirstOrDefault(c => c.MappingName == mappingName);

			// The column must also pass IsValidColumn, so hidden, non-draggable and bookkeeping
			// columns never appear even when visible in the grid.
			if (column == null || !IsValidColumn(column, compositeResult as AesthetixCompositeResult)) continue;

			if (value is int intValue)
				keyValuePairs.Add(new KeyValuePair<string, object>(column.HeaderText, intValue.ToString("F0", culture)));
			else if (value is float floatValue)
				keyValuePairs.Add(new(column.HeaderText, floatValue.ToString("F2", culture)));
			else if (value is double doubleValue)
				keyValuePairs.Add(new(column.HeaderText, doubleValue.ToString("F2", culture)));
			else
				keyValuePairs.Add(new(column.HeaderText, value));
		}


		return keyValuePairs;


	}

	/// <summary>
	/// Returns an empty list when either input is null. Otherwise it yields one entry per mapping
	/// name in column order, skipping null or whitespace-only values unless the result failed, in
	/// which case they become "-".
	/// </summary>
	private static List<(string mappingName, object value)> GetRelevantProperties(object rootObject, List<string> mappingNames, bool failed)
	{
		var keyValuePairs = new List<(string mappingName, object value)>();

		if (rootObject == null || mappingNames == null)
			return keyValuePairs;

		foreach (var mappingName in mappingNames)
		{
			var value = GetNestedPropertyValue(rootObject, mappingName);
			if (value == null || (value is string str && string.IsNullOrWhiteSpace(str)))
			{
				if (failed)
				{
					keyValuePairs.Add((mappingName, "-"));
				}
				continue;
			}
			keyValuePairs.Add((mappingName, value));
		}
		return keyValuePairs;
	}
	/// <summary>
	/// Walks a path such as "Result.Values[2]" one dot-separated segment at a time, looking up each
	/// property by its name without the index. The walk returns null as soon as an intermediate
	/// value is null or a property is missing.
	/// </summary>
	private static object GetNestedPropertyValue(object obj, string propertyPath)
	{
		var properties = propertyPath.Split('.');
		object currentObj = obj;

		foreach (var property in properties)
		{
			if (currentObj == null)
				return null;

			var propertyInfo = currentObj.GetType().GetProperty(ExtractString(property));
			if (propertyInfo == null)
				return null;

			currentObj = propertyInfo.GetValue(currentObj);

			// Indexing applies only when the property's value is an IList. An out-of-range index
			// yields null, while a bracket segment without a parsable digit index makes
			// ExtractIndex throw.
			if (property.Contains('[') && currentObj is System.Collections.IList list)
			{
				var index = ExtractIndex(property);
				currentObj = index >= 0 && index < list.Count ? list[index] : null;
			}
		}

		return currentObj;
	}

	/// <summary>
	/// Dispatches on the value's runtime type; types not listed add nothing. Keys here carry a " :
	/// " suffix after the header text, unlike the keys built in Convert.
	/// </summary>
	private static void AddKeyValuePair(List<KeyValuePair<string, object>> keyValuePairs, Columns columns, object value, string propertyName, AesthetixCompositeResult compositeResult)
	{
		switch (value)
		{
			case double doubleValue:
				AddDoubleKeyValuePair(keyValuePairs, columns, doubleValue, propertyName, compositeResult);
				break;
			case double[] doubleArray:
				AddDoubleArrayKeyValuePair(keyValuePairs, columns, doubleArray, propertyName, compositeResult);
				break;
			case List<double> doubleList:
				AddDoubleListKeyValuePair(keyValuePairs, columns, doubleList, propertyName, compositeResult);
				break;
			case string stringValue:
				var stringColumn = columns.FirstOrDefault(c => c.MappingName == propertyName);

				if (stringColumn == null || !IsValidColumn(stringColumn, compositeResult)) break;
				keyValuePairs.Add(new(stringColumn.HeaderText + " : ", stringValue));
				break;
			case int intValue:
				var intColumn = columns.FirstOrDefault(c => c.MappingName == propertyName);

				if (intColumn == null || !IsValidColumn(intColumn, compositeResult)) break;
				keyValuePairs.Add(new(intColumn.HeaderText + " : ", intValue));
				break;
			case List<int> intList:
				var intListColumn = columns.FirstOrDefault(c => c.MappingName == propertyName);

				if (intListColumn != null && IsValidColumn(intListColumn, compositeResult))
					keyValuePairs.Add(new(intListColumn.HeaderText + " : ", string.Join(", ", intList)));
				break;
		}
	}

	private static void AddDoubleKeyValuePair(List<KeyValuePair<string, object>> keyValuePairs, Columns visibleColumns, double value, string propertyName, AesthetixCompositeResult compositeResult)
	{
		// Rounded to two decimals before insertion, so 3.14159 is stored as the double 3.14 rather
		// than as formatted text.
		value = Math.Round(value, 2);

		var column = visibleColumns.FirstOrDefault(c => c.MappingName == propertyName);

		if (column == null)
			return;

		if (IsValidColumn(column, compositeResult))
			keyValuePairs.Add(new(column.HeaderText + " : ", value));
	}

	private static void AddDoubleArrayKeyValuePair(List<KeyValuePair<string, object>> keyValuePairs, Columns visibleColumns, double[] doubleArray, string propertyName, AesthetixCompositeResult compositeResult)
	{
		// Matches every column whose mapping name begins with propertyName, so one array can feed
		// several indexed columns as well as an unindexed one.
		foreach (var arrayColumn in visibleColumns.Where(c => c.MappingName.StartsWith(propertyName)))
		{
			var valueToAdd = GetArrayValue(doubleArray, arrayColumn);
			if (valueToAdd != null && IsValidColumn((GridColumn)arrayColumn, compositeResult))
				keyValuePairs.Add(new(arrayColumn.HeaderText + " : ", valueToAdd));
		}
	}

	private static void AddDoubleListKeyValuePair(List<KeyValuePair<string, object>> keyValuePairs, Columns visibleColumns, List<double> doubleList, string propertyName, AesthetixCompositeResult compositeResult)
	{
		foreach (var arrayColumn in visibleColumns.Where(c => c.MappingName.StartsWith(propertyName)))
		{
			var valueToAdd = GetListValue(doubleList, arrayColumn);
			if (valueToAdd != null && IsValidColumn((GridColumn)arrayColumn, compositeResult))
				keyValuePairs.Add(new(arrayColumn.HeaderText + " : ", valueToAdd));
		}
	}

	/// <summary>
	/// An indexed column gets that single element rounded to two decimals, or null when the index
	/// is out of range. An unindexed column gets all elements joined, so [1.234, 5.678] becomes
	/// "1.23, 5.68".
	/// </summary>
	private static object GetArrayValue(double[] doubleArray, GridColumn arrayColumn)
	{
		if (arrayColumn.MappingName.Contains('['))
		{
			var index = ExtractIndex(arrayColumn.MappingName);
			if (index >= 0 && index < doubleArray.Length)
				return Math.Round(doubleArray[index], 2);
		}
		else
		{
			return string.Join(", ", doubleArray.Select(v => Math.Round(v, 2)));
		}

		return null;
	}

	/// <summary>
	/// Same rules as GetArrayValue, applied to a List&lt;double&gt; and bounded by Count.
	/// </summary>
	private static object GetListValue(List<double> doubleList, GridColumn arrayColumn)
	{
		if (arrayColumn.MappingName.Contains('['))
		{
			var index = ExtractIndex(arrayColumn.MappingName);
			if (index >= 0 && index < doubleList.Count)
				return Math.Round(doubleList[index], 2);
		}
		else
		{
			return string.Join(", ", doubleList.Select(v => Math.Round(v, 2)));
		}

		return null;
	}

	private static bool IsValidColumn(GridColumn column, AesthetixCompositeResult compositeResult)
	{
		// Accepts only draggable, non-hidden columns and excludes the MeasurementIndex,
		// DateCreated and InstrumentSn mapping names.
		return column != null && column.AllowDragging && !column.IsHidden && column.MappingName != "MeasurementIndex" && column.MappingName != "DateCreated" && column.MappingName != "InstrumentSn";
	}

	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
	{
		throw new NotImplementedException();
	}
}
public class MeasurementComponentToValueConverter : IMultiValueConverter
{
	/// <summary>
	/// values[0] must be a List&lt;MeasurementComponent&gt;, and values[1] and values[2] are the
	/// component and sub-component names, compared through ToString. The method returns the first
	/// name-matching sub-component's Data.Value. It returns null when that Data or Value is null,
	/// when nothing matches, or when any input is null or unset.
	/// </summary>
	public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
	{
		if (!values.Contains(DependencyProperty.UnsetValue) && !values.Contains(null))
		{
			foreach (var component in (List<MeasurementComponent>)values[0])
				if(component.Name == values[1].ToString() && component.Components != null)
					foreach (var subComponent in component.Components)
					    if (subComponent.Name == values[2].ToString())
                            return subComponent.Data != null && subComponent.Data.Value != null ? subComponent.Data.Value : null;
			return null;
		}
		return null;
	}

	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
	{
		throw new NotImplementedException();
	}


}
public class BorderThicknessMultiplier : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
	{
		// The parameter is parsed with the current culture rather than the culture argument.
		var multiplier = double.Parse((string)parameter);
		// Thickness is a struct, so the unboxed copy is scaled and returned. For example,
		// (1,2,1,2) with parameter "2" becomes (2,4,2,4).
		var val = (Thickness) value; 
		
		val.Top *= multiplier;
		val.Bottom *= multiplier;
		val.Left *= multiplier;
		val.Right *= multiplier;
		return val;
	}

	/// <summary>
	/// Ignores the incoming value and returns the parameter as a double.
	/// </summary>
	public object ConvertBack(object values, Type targetType, object parameter, System.Globalization.CultureInfo culture) => double.Parse(parameter.ToString());
}
public class UiElementListCountGreaterThanIntToVisibility : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
	{
		int count = int.Parse((string) parameter);
		// Collapses once the list holds more elements than the parameter: with "3", four elements
		// collapse and three stay visible.
		if (((List<UIElement>) value).Count() > count)
		{
			return Visibility.Collapsed;
		}
		else
		{
			return Visibility.Visible;
		}
	}

	public object ConvertBack(object values, Type targetType, object parameter, System.Globalization.CultureInfo culture) => double.Parse(parameter.ToString());
}
public class IntAdder : IValueConverter
{
	/// <summary>
	/// Adds the parsed parameter, so value 5 with "2" gives 7, and ConvertBack maps 7 back to 5.
	/// </summary>
	public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => (int)value + int.Parse((string)parameter);

	public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => (int)value - int.Parse(parameter.ToString());
}
