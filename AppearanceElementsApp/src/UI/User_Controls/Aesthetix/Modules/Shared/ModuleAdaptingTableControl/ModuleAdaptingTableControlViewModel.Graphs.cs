/*
 * Builds the gloss and texture profile graphs for the expanded result and runs the result grid's
 * commands: column help, measurement error display, copy, upload and a refresh when the column
 * menu closes. Each gloss command flips or moves an indicator and then re-renders through
 * UpdateGlossProfile. Each texture command re-renders through UpdateTextureProfile and then
 * recomputes Ra and Rz from the new CellProfileGraph, so the render must come first. A single
 * cancellation source field tracks the current details load and is replaced on every start.
 * Reflection helpers average numeric properties, and lists or arrays of them, across a set of
 * composite results while skipping strings and images.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AppearanceElementsApp.Backend.Data_Management;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Base;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Services.DeviceServices;
using AppearanceElementsApp.Business.Services.DeviceServices.Aesthetix;
using AppearanceElementsApp.Business.Services.Help;
using AppearanceElementsApp.Business.Settings;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using Jalsavo.RilNetCalculations.Business;

namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules.Shared.ModuleAdaptingTableControl;

public partial class ModuleAdaptingTableControlViewModel : ObservableRecipient, IDisposable
{
    [RelayCommand]
    [LogCommand]
    private void ChangeGlossGraphOrientation()
    {
        // Flipping the flag alone does not change the graph, so the profile is re-rendered
        // straight away along the other axis.
        GlossIndicatorOrientation = !GlossIndicatorOrientation;
        UpdateGlossProfile();
    }
    
    private void UpdateGlossProfile()
    {
        var expandedResult = ResultsService.ExpandedResult;
        // With no expanded result or no 3D gloss data there is nothing to slice, and the current
        // GlossProfileGraph is left as it is.
        if (expandedResult?.Gloss3DPlotData == null) return;

        _3DPlotData gloss3DPlotData   = expandedResult.Gloss3DPlotData;
        double?     glossValue        = expandedResult.GlossValue;

        // Without a ComPixelCoord on the expanded result, the reference coordinate stays at the
        // default Point (0,0).
        Point indicatorRefCoord = default;
        if (ResultsService.ExpandedResult?.ComPixelCoord is Point com)
            indicatorRefCoord = com;

        // In normalised mode the axis and the gloss value passed to the renderer are both pinned
        // to 1.0, replacing the measured GlossValue for this render only.
        if (IsGlossGraphNormalised)
        {
            GlossProfileGraphAxisMax = 1.0;
            glossValue = 1.0;
        }
        else
        {
            // The axis top scales inversely with the HDR modifier: for example, a modifier of 4
            // gives an axis maximum of 25.
            GlossProfileGraphAxisMax = 100.0 / HdrImageModifier;
        }

        GlossProfileGraph = Graphing.Render_2D_Gloss_Graph_From_3D_Graph(
            gloss3DPlotData,
            GlossIndicatorOrientation,
            indicatorRefCoord,
            GlossIndicatorCoord,
            GlossProfileGraphAxisMax,
            glossValue);
    }

    [RelayCommand]
    [LogCommand]
    private void UpdateCellIndicatorPosition(Point newPoint)
    {
        // The Point comes from the command parameter, and the profile and its Ra/Rz values are
        // then rebuilt for the new position.
        CellIndicatorCoord = newPoint;
        UpdateTextureProfile();
        CalculateTextureProfileValues();
    }
    
    [RelayCommand]
    [LogCommand]
    private void ChangeCellGraphOrientation()
    {
        CellIndicatorOrientation = !CellIndicatorOrientation;
        UpdateTextureProfile();
        CalculateTextureProfileValues();
    }

    private void UpdateTextureProfile()
    {
        try
        {
            // The modifier is the largest height sample, or 1 when the texture data or its heights
            // are missing. A failed slice is reported in a dialog and leaves the previous
            // CellProfileGraph in place.
            CellProfileGraph = Graphing.Render_2D_Graph_From_3D_Graph(
                ResultsService.ExpandedResult?.Texture3DPlotData,
                CellIndicatorOrientation,
                CellIndicatorCoord,
                modifier: (float)(ResultsService.ExpandedResult?.Texture3DPlotData?.HeightData?.Max() ?? 1));
        }
        catch (Exception ex)
        {
            _dialogService.ShowErrorMessage(22, "LOC_Error", "LOC_Extract_2D_Data_Error", ex.Message);
        }
    }

    private void CalculateTextureProfileValues()
    {
        // Both roughness values are taken from the Y values of the current CellProfileGraph, so
        // they describe whichever profile was last rendered successfully.
        RaValue = SurfaceCalculations.RaXProfile(CellProfileGraph.PlotData.Select(d => d.Y).ToArray(),
            CellProfileGraph.PlotData.Count);
        RzValue = SurfaceCalculations.RzProfile(CellProfileGraph.PlotData.Select(d => d.Y).ToArray());
    }

    [RelayCommand]
    [LogCommand]
    private void ShowColumnHelp()
    {
        // Only these six module IDs open a help article. Any other ID, or no configured module,
        // does nothing.
        if (CurrentUserConfiguredModule?.ModuleId == AesthetixModuleIds.SurfaceBrilliance)
        {
            Ioc.Resolve<IHelpService>().ShowHelp(HelpArticleKey.HMetricHelpSurfaceBrilliance);                
        }
        else if (CurrentUserConfiguredModule?.ModuleId == AesthetixModuleIds.EffectFinish)
        {
            Ioc.Resolve<IHelpService>().ShowHelp(HelpArticleKey.HMetricHelpEffectFinish);                
        }
        else if (CurrentUserConfiguredModule?.ModuleId == AesthetixModuleIds.Texture)
        {
            Ioc.Resolve<IHelpService>().ShowHelp(HelpArticleKey.HMetricHelpTexture);                
        }
        else if (CurrentUserConfiguredModule?.ModuleId == AesthetixModuleIds.CrossCutAdhesion)
        {
            Ioc.Resolve<IHelpService>().ShowHelp(HelpArticleKey.HMetricHelpCrossCutAdhesion);                
        }
        else if (CurrentUserConfiguredModule?.ModuleId == AesthetixModuleIds.LinearScratch)
        {
            Ioc.Resolve<IHelpService>().ShowHelp(HelpArticleKey.HMetricHelpLinearScratch);                
        }
        else if (CurrentUserConfiguredModule?.ModuleId == AesthetixModuleIds.PolishingQuality)
        {
            Ioc.Resolve<IHelpService>().ShowHelp(HelpArticleKey.HMetricHelpPolishingQuality);                
        }
    }
    
    [RelayCommand]
    [LogCommand]
    private void ShowMeasurementErrors(AesthetixCompositeResult result)
    {
        var errors = result?.ErrorData;
        // A null result or an empty error list returns without showing anything.
        if (errors == null || errors.Count == 0) return;
        _dialogService.ShowMessageBox("LOC_Warning", "LOC_Error_Measurement", MeasurementErrorFormatter.FormatForDialog(errors), MessageIcons.Warning);
    }

    private CancellationTokenSource StartDetailsLoad()
    {
        // Any earlier load is cancelled and disposed first, so only one source is live at a time.
        // The caller receives the same instance that is stored in the field.
        CancelDetailsLoad();
        _detailsLoadCancellation = new CancellationTokenSource();
        return _detailsLoadCancellation;
    }

    private void CancelDetailsLoad()
    {
        // Calling this twice is harmless: the field is nulled after disposal, so the second call
        // returns here.
        if (_detailsLoadCancellation == null)
            return;

        _detailsLoadCancellation.Cancel();
        _detailsLoadCancellation.Dispose();
        _detailsLoadCancellation = null;
    }

    [RelayCommand]
    [LogCommand]
    private void ColumnContextMenuClosed(object obj)
    {
        // The refresh is started without awaiting it, so the menu closes without waiting for the
        // data to reload.
        AsyncHelper.RunAndForget(ResultsService.RefreshDataCascade(this.CurrentUserConfiguredModule?.Module));
    }
    
    private static bool IsAverageableType(Type type) =>
        IsNumericType(type) || IsNumericListOrArray(type);

    /// <summary>
    /// Underscores become spaces and the parts are joined with " - ". For example, ("Gloss_Value",
    /// "Mean") gives "Gloss Value - Mean".
    /// </summary>
    private static string FormatPropertyName(params string[] names) =>
        string.Join(" - ", names.Select(n => n.Replace("_", " ")));

    /// <summary>
    /// Creates a fresh instance of the property's type and sets each numeric sub-property to the
    /// mean of that sub-property across every result in the list. Sub-properties that cannot be
    /// averaged keep the instance's default values.
    /// </summary>
    private static object? AverageClassProperty(PropertyInfo property, IList results)
    {
        var propType = property.PropertyType;
        // Strings and image-valued properties produce null instead of an averaged object.
        if (propType == typeof(string) || IsImageType(propType) || IsImageCollectionType(propType))
            return null;

        var subProperties = propType.GetProperties();
        // Activator.CreateInstance needs a parameterless constructor on the property type; without
        // one it throws here, before the per-sub-property try block.
        var averaged = Activator.CreateInstance(propType);

        foreach (var subProp in subProperties)
        {
            try
            {
                // A nullable sub-property is classified by its underlying type, so int? is handled
                // in the int branch.
                var subType = Nullable.GetUnderlyingType(subProp.PropertyType) ?? subProp.PropertyType;
                if (IsImageType(subType) || IsImageCollectionType(subType))
                    continue;

                // Results that are not AesthetixCompositeResult, or whose values are null, drop
                // out of the average. The average is then truncated by the int cast: values 2 and
                // 3 average to 2.5 and are stored as 2.
                if (subType == typeof(int))
                {
                    var values = results.Cast<object>()
                        .Select(r => ((object)(r as AesthetixCompositeResult))
                            ?.GetType().GetProperty(property.Name)?.GetValue(r as AesthetixCompositeResult))
                        .Select(v => subProp.GetValue(v))
                        .OfType<int?>()
                        .Where(v => v.HasValue)
                        .Select(v => v!.Value)
                        .ToList();
                    if (values.Count > 0)
                        subProp.SetValue(averaged, (int)values.Average());
                }
                else if (subType == typeof(double) || subType == typeof(float))
                {
                    // Filtering on IConvertible drops null values. The double average is converted
                    // back to the sub-property's own type, so a float property receives a float.
                    var values = results.Cast<object>()
                        .Select(r => ((object)(r as AesthetixCompositeResult))
                            ?.GetType().GetProperty(property.Name)?.GetValue(r as AesthetixCompositeResult))
                        .Select(v => subProp.GetValue(v))
                        .OfType<IConvertible>()
                        .Select(v => Convert.ToDouble(v))
                        .ToList();
                    if (values.Count > 0)
                        subProp.SetValue(averaged, Convert.ChangeType(values.Average(), subType));
                }
                else if (IsNumericListOrArray(subType))
                {
                    var elementType = GetNumericElementType(subType);
                    if (elementType == null) continue;

                    var lists = results.Cast<object?>()
                        .Select(r => ((object)(r as AesthetixCompositeResult))
                            ?.GetType().GetProperty(property.Name)?.GetValue(r as AesthetixCompositeResult))
                        .Select(v => subProp.GetValue(v))
                        .Where(val => val != null)
                        .ToList();

                    var count = lists.Count > 0 ? GetListOrArrayCount(lists[0]!) : 0;
                    var allSameCount = lists.All(l => GetListOrArrayCount(l!) == count);

                    // Element-wise averaging only happens when every result supplied a non-null
                    // list and all lists share the same positive length. For example, [1,3] and
                    // [3,5] average to [2,4]. Otherwise the sub-property keeps its default.
                    if (lists.Count == results.Count && count > 0 && allSameCount)
                    {
                        var averages = new double[count];
                        for (int i = 0; i < count; i++)
                        {
                            var values = lists.Select(l => Convert.ToDouble(GetListOrArrayValue(l!, i))).ToList();
                            averages[i] = values.Average();
                        }

                        // The result container matches the declared shape: an array for array
                        // properties and a List<T> of the element type otherwise, with each
                        // average converted back to that element type.
                        if (subType.IsArray)
                        {
                            var array = Array.CreateInstance(elementType, count);
                            for (int i = 0; i < count; i++)
                                array.SetValue(Convert.ChangeType(averages[i], elementType), i);
                            subProp.SetValue(averaged, array);
                        }
                        else
                        {
                            var list = (IList)Activator.CreateInstance(
                                typeof(List<>).MakeGenericType(elementType))!;
                            for (int i = 0; i < count; i++)
                                list.Add(Convert.ChangeType(averages[i], elementType));
                            subProp.SetValue(averaged, list);
                        }
                    }
                }
            }
            catch { }
        }

        return averaged;
    }

    private static bool IsImageType(Type type) =>
        typeof(System.Windows.Media.ImageSource).IsAssignableFrom(type) ||
        typeof(System.Windows.Media.Imaging.BitmapSource).IsAssignableFrom(type);

    /// <summary>
    /// Only List&lt;T&gt; of an image type counts as an image collection; arrays of images do not
    /// match here.
    /// </summary>
    private static bool IsImageCollectionType(Type type)
    {
        if (!type.IsGenericType) return false;
        if (type.GetGenericTypeDefinition() != typeof(List<>)) return false;
        var elementType = type.GenericTypeArguments[0];
        return IsImageType(elementType);
    }

    private static bool IsNumericListOrArray(Type type)
    {
        if (type.IsArray)
            return IsNumericType(type.GetElementType()!);
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            return IsNumericType(type.GenericTypeArguments[0]);
        return false;
    }

    private static Type? GetNumericElementType(Type type)
    {
        if (type.IsArray && IsNumericType(type.GetElementType()!))
            return type.GetElementType();
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) &&
            IsNumericType(type.GenericTypeArguments[0]))
            return type.GenericTypeArguments[0];
        return null;
    }

    /// <summary>
    /// Just these four types count as numeric, so long, short and the other integral types are
    /// never averaged.
    /// </summary>
    private static bool IsNumericType(Type type) =>
        type == typeof(int) || type == typeof(double) || type == typeof(float) || type == typeof(decimal);

    /// <summary>
    /// Anything that is neither an Array nor an ICollection reports a count of 0, which stops the
    /// list branch from averaging it.
    /// </summary>
    private static int GetListOrArrayCount(object listOrArray)
    {
        if (listOrArray is Array arr) return arr.Length;
        if (listOrArray is ICollection col) return col.Count;
        return 0;
    }

    private static object? GetListOrArrayValue(object listOrArray, int index)
    {
        if (listOrArray is Array arr) return arr.GetValue(index);
        if (listOrArray is IList list) return list[index];
        return null;
    }
    
    [RelayCommand]
    [LogCommand]
    private void CopySelected(object obj)
    {
        // Only a Syncfusion grid record context-menu argument triggers the copy, which copies the
        // grid's current selection. Any other parameter is ignored.
        if (obj is Syncfusion.UI.Xaml.Grid.GridRecordContextMenuInfo args)
        {
            args.DataGrid.GridCopyPaste.Copy();
        }
    }
    
    [RelayCommand]
    [LogCommand]
    private void UploadToDatabase(AesthetixCompositeResult aesthetixResult)
    {
        // The result is captured in a local, and the upload is handed to AsyncHelper.RunInThread
        // so that the await inside runs off the calling command.
        var res = aesthetixResult;
        AsyncHelper.RunInThread(async () =>
        {
            await UploadMeasurementComponent(res);
        });
    }
}
