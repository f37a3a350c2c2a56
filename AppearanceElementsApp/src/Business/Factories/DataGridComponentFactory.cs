using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Shared;

namespace AppearanceElementsApp.Business.Factories;

/// <summary>
/// Static builders for Syncfusion grid columns. The later forms reuse the earlier ones and then
/// adjust single flags.
/// </summary>
public class DataGridComponentFactory
{
	public static GridComboBoxColumn GenerateComboBoxColumn(string headerText, string mappingName, bool allowEditing, bool allowDragging, bool isHidden = false)
	{
		GridComboBoxColumn gridComboBoxColumn = new()
		{
			HeaderText = headerText,
			MappingName = mappingName,
			AllowDragging = allowDragging,
			AllowEditing = allowEditing,
			IsHidden = isHidden
		};

		return gridComboBoxColumn;
	}

	public static GridNumericColumn GenerateNumericColumn(string headerText, string mappingName, bool allowNull, bool allowDragging, bool isHidden = false)
	{
		// Nulls are shown as "-.--" only when allowNull is true. Two decimals are shown.
		GridNumericColumn gridNumericColumn = new()
		{
			HeaderText = headerText,
			MappingName = mappingName,
			NullText = "-.--",
			AllowNullValue = allowNull,
			AllowDragging = allowDragging,
			NumberDecimalDigits = 2,
			IsHidden = isHidden
		};

		return gridNumericColumn;
	}

	/// <summary>
	/// The numeric overload the named forms below delegate to. It is the only one that sets
	/// alignment.
	/// </summary>
	public static GridNumericColumn GenerateNumericColumn(string headerText, string mappingName, bool allowNull, bool allowDragging, int decimalDigits, bool isHidden = false, TextAlignment textAlignment = TextAlignment.Right)
	{
		GridNumericColumn gridNumericColumn = new()
		{
			HeaderText = headerText,
			MappingName = mappingName,
			NullText = "-.--",
			AllowNullValue = allowNull,
			AllowDragging = allowDragging,
			NumberDecimalDigits = decimalDigits,
			IsHidden = isHidden,
			TextAlignment = textAlignment
		};

		return gridNumericColumn;
	}

	public static GridNumericColumn GenerateNumericColumn(string headerText, string mappingName, Binding displayBinding, bool allowNull, bool allowDragging, bool isHidden = false)
	{
		GridNumericColumn gridNumericColumn = new()
		{
			HeaderText = headerText,
			MappingName = mappingName,
			DisplayBinding = displayBinding,
			NullText = "-.--",
			AllowNullValue = allowNull,
			AllowDragging = allowDragging,
			NumberDecimalDigits = 2,
			IsHidden = isHidden
		};

		return gridNumericColumn;
	}

	public static GridDateTimeColumn GenerateDateTimeColumn(string headerText, string mappingName, string customPattern, DateTimePattern dateTimePattern)
	{
		GridDateTimeColumn gridDateTimeColumn = new()
		{
			HeaderText = headerText,
			MappingName = mappingName,
			AllowDragging = true,
			CustomPattern = customPattern,
			Pattern = dateTimePattern
		};
		return gridDateTimeColumn;
	}

	public static GridCheckBoxSelectorColumn GenerateCheckBoxSelectorColumn(string mappingName, double width)
	{
		return new GridCheckBoxSelectorColumn()
		{
			MappingName = mappingName,
			Width = width,
			AllowFiltering = false,
			AllowSorting = false,
			AllowGrouping = false,
			AllowDragging = false,
			AllowResizing = false,
			AllowCheckBoxOnHeader = true
		};
	}

	/// <summary>
	/// The caller's header template replaces the built-in select-all checkbox. Width defaults to
	/// 40.
	/// </summary>
	public static GridTemplateColumn GenerateCustomCheckBoxSelectorColumn(string mappingName, DataTemplate headerTemplate, DataTemplate cellTemplate, double width = 40)
	{
		return new GridTemplateColumn
		{
			MappingName = mappingName,
			Width = width,
			HeaderTemplate = headerTemplate,
			CellTemplate = cellTemplate,
			AllowFiltering = false,
			AllowSorting = false,
			AllowGrouping = false,
			AllowDragging = false,
			AllowResizing = false
		};
	}

	public static GridTemplateColumn GenerateTemplateColumn(string mappingName, DataTemplate headerTemplate, DataTemplate cellTemplate, bool setCellBoundValue = false)
	{
		return new GridTemplateColumn
		{
			MappingName = mappingName,
			HeaderTemplate = headerTemplate,
			CellTemplate = cellTemplate,
			SetCellBoundValue = setCellBoundValue,
			AllowFiltering = false,
			AllowSorting = false,
			AllowGrouping = false,
			AllowDragging = false,
			AllowResizing = false
		};
	}

	public static GridTemplateColumn GenerateTemplateColumn(string mappingName, DataTemplate headerTemplate, DataTemplate cellTemplate, double width, bool setCellBoundValue = false)
	{
		return new GridTemplateColumn
		{
			MappingName = mappingName,
			HeaderTemplate = headerTemplate,
			CellTemplate = cellTemplate,
			SetCellBoundValue = setCellBoundValue,
			Width = width,
			AllowFiltering = false,
			AllowSorting = false,
			AllowGrouping = false,
			AllowDragging = false,
			AllowResizing = false,
		};
	}

	public static GridTextColumn GenerateTextColumn(string headerText, string mappingName, bool allowEditing, bool allowDragging)
	{

		GridTextColumn gridTextColumn = new()
		{
			HeaderText = headerText,
			MappingName = mappingName,
			AllowEditing = allowEditing,
			AllowDragging = allowDragging,
		};

		return gridTextColumn;
	}

	public static GridTextColumn GenerateTextColumn(string headerText, string mappingName, bool allowEditing, bool allowDragging, bool allowResizing, bool isHidden = false)
	{
		GridTextColumn gridTextColumn = new()
		{
			HeaderText = headerText,
			MappingName = mappingName,
			AllowEditing = allowEditing,
			AllowDragging = allowDragging,
			AllowResizing = allowResizing,
			IsHidden = isHidden
		};

		return gridTextColumn;
	}

	public static GridTextColumn GenerateTextColumn(string headerText, string mappingName, bool allowEditing, bool allowDragging, TextWrapping wrapping)
	{

		GridTextColumn gridTextColumn = new()
		{
			HeaderText = headerText,
			MappingName = mappingName,
			AllowEditing = allowEditing,
			AllowDragging = allowDragging,
			TextWrapping = wrapping
		};

		return gridTextColumn;
	}

	public static GridTextColumn GenerateTextColumn(string headerText, string mappingName, bool allowEditing, bool allowDragging, TextWrapping wrapping, TextTrimming textTrimming)
	{

		GridTextColumn gridTextColumn = new()
		{
			HeaderText = headerText,
			MappingName = mappingName,
			AllowEditing = allowEditing,
			AllowDragging = allowDragging,
			TextWrapping = wrapping,
			TextTrimming = textTrimming,
			CellStyle = new Style(typeof(GridCell))
		};
		// The tooltip binds to the same path as the cell, so trimmed text can be read in full. It
		// is added to the new style created above.
		gridTextColumn.CellStyle.Setters.Add(new Setter(ToolTipService.ToolTipProperty, new Binding(mappingName)));

		return gridTextColumn;
	}

	/// <summary>
	/// With ShowSummaryInRow false, summaries appear per column. The title spans titleColumnCount
	/// columns.
	/// </summary>
	public static GridSummaryRow GenerateSummaryRow(string name, string titleText, int titleColumnCount)
	{
		GridSummaryRow summaryRow = new()
		{
			Name = name,
			Title = titleText,
			TitleColumnCount = titleColumnCount,
			ShowSummaryInRow = false
		};

		return summaryRow;
	}

	#region Forms the module tables call by name

	// The three module tables (ModuleFactory, AesthetixModuleService, TamsModuleService) name the flags of the
	// generators above differently. C# does not overload on names, so each form below differs from the one above it
	// in type or order, and reuses it to build the column.

	/// <summary>
	/// Numeric column as <c>AesthetixModuleService</c> calls it. Its callers pass in <paramref name="useGlossScaling"/>
	/// the flag ModuleFactory passes as the hidden flag for the same columns (same values, e.g. the RGB columns shown in
	/// Surface Brilliance and Texture only); no gloss scaling exists in the app, so it hides the column like <c>isHidden</c>.
	/// </summary>
	public static GridNumericColumn GenerateNumericColumn(string headerText, string mappingName, bool allowNull, bool allowDragging, TextAlignment alignment, int numberOfDecimals, bool useGlossScaling)
		=> GenerateNumericColumn(headerText, mappingName, allowNull, allowDragging, numberOfDecimals, useGlossScaling, alignment);

	/// <summary>Numeric column as ModuleFactory calls it (nullable values shown as "-.--"; no alignment given keeps it right-aligned).</summary>
	public static GridNumericColumn GenerateNumericColumn(string headerText, string mappingName, bool allowEditing, bool allowFiltering, int numberDecimalDigits = 2, bool hideColumn = false, TextAlignment? textAlignment = null)
	{
		// The arguments match the seven-parameter overload with a non-nullable TextAlignment
		// exactly, so that overload is chosen over this one. Passing a nullable alignment here
		// would call this method again. Nulls are always allowed and dragging is always off.
		GridNumericColumn gridNumericColumn = GenerateNumericColumn(headerText, mappingName, true, false, numberDecimalDigits, hideColumn, textAlignment ?? TextAlignment.Right);
		gridNumericColumn.AllowEditing = allowEditing;
		gridNumericColumn.AllowFiltering = allowFiltering;

		return gridNumericColumn;
	}

	/// <summary>Numeric column showing its value through <paramref name="displayBinding"/> (e.g. a converter), as ModuleFactory calls it.</summary>
	public static GridNumericColumn GenerateNumericColumn(string headerText, string mappingName, BindingBase displayBinding, bool allowEditing, bool allowFiltering, bool hideColumn = false)
	{
		// The named hideColumn argument pins the call to the ModuleFactory form above, giving null
		// allowed, two decimals and right alignment.
		GridNumericColumn gridNumericColumn = GenerateNumericColumn(headerText, mappingName, allowEditing, allowFiltering, hideColumn: hideColumn);
		gridNumericColumn.DisplayBinding = displayBinding;

		return gridNumericColumn;
	}

	/// <summary>
	/// Numeric column as <c>TamsModuleService</c> calls it. <paramref name="visibility"/> is passed true for the
	/// detail columns (sub-band Sa/Ra/RSM values) and false for the index and main metrics: true hides the column.
	/// </summary>
	public static GridNumericColumn GenerateNumericColumn(string headerText, string mappingName, bool allowEditing, bool allowSorting, bool visibility, int numberDecimalDigits = 2, TextAlignment textAlignment = TextAlignment.Right)
	{
		// Resolves to the alignment overload, since an int cannot convert to the bool visibility
		// parameter. Dragging is always off.
		GridNumericColumn gridNumericColumn = GenerateNumericColumn(headerText, mappingName, true, false, numberDecimalDigits, visibility, textAlignment);
		gridNumericColumn.AllowEditing = allowEditing;
		gridNumericColumn.AllowSorting = allowSorting;

		return gridNumericColumn;
	}

	/// <summary>Text column as ModuleFactory calls it; a wrapping/trimming left null keeps the column's default.</summary>
	public static GridTextColumn GenerateTextColumn(string headerText, string mappingName, bool allowEditing, bool allowFiltering, TextWrapping? wrapping = null, TextTrimming? textTrimming = null)
	{
		// Only the trimming overload adds the tooltip style, so a column without trimming gets no
		// tooltip. Dragging is always off.
		GridTextColumn gridTextColumn = textTrimming is { } trimming
			? GenerateTextColumn(headerText, mappingName, allowEditing, false, wrapping ?? TextWrapping.NoWrap, trimming)
			: GenerateTextColumn(headerText, mappingName, allowEditing, false, wrapping ?? TextWrapping.NoWrap);
		gridTextColumn.AllowFiltering = allowFiltering;

		return gridTextColumn;
	}

	/// <summary>
	/// Text column as <c>TamsModuleService</c> calls it. The user hides a grid column by resizing it away, so
	/// <paramref name="allowHiding"/> is the column's resizing; <paramref name="visibility"/> true hides the column
	/// (as for the numeric columns); <paramref name="width"/> NaN sizes it automatically.
	/// </summary>
	public static GridTextColumn GenerateTextColumn(string headerText, string mappingName, bool allowEditing, bool allowSorting, bool allowHiding = true, bool visibility = false, double width = double.NaN)
	{
		// Resolves to the six-parameter overload because it needs no defaulted argument, while
		// this one would need width. Giving that overload an extra optional parameter would turn
		// this into a self-call.
		GridTextColumn gridTextColumn = GenerateTextColumn(headerText, mappingName, allowEditing, false, allowHiding, visibility);
		gridTextColumn.AllowSorting = allowSorting;
		// Set after construction, so NaN (automatic sizing) applies unless the caller gives a
		// width.
		gridTextColumn.Width = width;

		return gridTextColumn;
	}

	/// <summary>
	/// Template column drawing the mapped value (an RGB square), as ModuleFactory calls it: the cell template gets the
	/// bound value (the same template serves several colour columns), and <paramref name="hideColumn"/> hides it.
	/// </summary>
	public static GridTemplateColumn GenerateTemplateColumn(string mappingName, DataTemplate headerTemplate, DataTemplate cellTemplate, bool hideColumn, bool setCellBoundValue = true)
	{
		// Resolves to the four-argument overload, which needs no default. Unlike that overload,
		// setCellBoundValue defaults to true here.
		GridTemplateColumn gridTemplateColumn = GenerateTemplateColumn(mappingName, headerTemplate, cellTemplate, setCellBoundValue);
		gridTemplateColumn.IsHidden = hideColumn;

		return gridTemplateColumn;
	}

	/// <summary>Fixed-width template column (status icons), as <c>TamsModuleService</c> calls it.</summary>
	public static GridTemplateColumn GenerateTemplateColumn(string mappingName, DataTemplate headerTemplate, DataTemplate cellTemplate, bool allowEditing, double width)
	{
		// Editing is set after the width overload, which leaves it at the grid's default.
		GridTemplateColumn gridTemplateColumn = GenerateTemplateColumn(mappingName, headerTemplate, cellTemplate, width);
		gridTemplateColumn.AllowEditing = allowEditing;

		return gridTemplateColumn;
	}

	/// <summary>Date column shown with <paramref name="customPattern"/>, as <c>AesthetixModuleService</c> calls it.</summary>
	public static GridDateTimeColumn GenerateDateTimeColumn(string headerText, string mappingName, string customPattern)
		=> GenerateDateTimeColumn(headerText, mappingName, customPattern, DateTimePattern.CustomPattern);

	#endregion
}
