using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Shared;

namespace AppearanceElementsApp.Business.Factories;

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
		gridTextColumn.CellStyle.Setters.Add(new Setter(ToolTipService.ToolTipProperty, new Binding(mappingName)));

		return gridTextColumn;
	}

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
}
