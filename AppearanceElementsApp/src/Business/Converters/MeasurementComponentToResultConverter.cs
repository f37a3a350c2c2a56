/*
 * Converts a CompositeResult to and from its storage forms, a MeasurementMeta and a tree of
 * MeasurementComponent, by reflecting over the result's properties marked with DbInfo. Writing
 * uses ConvertToMeasurementMeta for metadata properties and ConvertToMeasurementComponent for
 * every marked property. The latter nests values under named composite containers and turns
 * images, image lists and plot data into file components. Reading goes through ConvertToResult,
 * which copies metadata by DbLocationName, then flattens the component tree and matches each leaf
 * to a property by DbLocationId. Adapter_Test runs both directions on one result and compares the
 * round trip property by property. All members are static and share no state.
 */
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Backend.Image_Manipulation;
using AppearanceElementsApp.Base.Aspects;
using AppearanceElementsApp.Business.Attributes;
using AppearanceElementsApp.Models;
using Newtonsoft.Json;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Converters;

public class MeasurementComponentToResultConverter
{
    /// <summary>
    /// Round-trips a result into storage form and back, with files included, and returns true only
    /// when every DbInfo property passes. A property passes when its original value was null,
    /// equals its rebuilt value, or produces the same components. Properties without DbInfo are not
    /// compared, and null from either conversion or from ConvertToResult gives false.
    /// </summary>
    public static bool Adapter_Test(CompositeResult result)
    {
        var convertedMeasMeta = ConvertToMeasurementMeta(result);
        var convertedResult = ConvertToMeasurementComponent(result);

        if (convertedMeasMeta == null || convertedResult == null) return false;

        var convertedCompResult = ConvertToResult(convertedMeasMeta, convertedResult, true);
        if (convertedCompResult == null) return false;

        var properties = result.GetType().GetProperties();
        var testResult = new List<string>();
        foreach (var property in properties)
            if (property.CustomAttributes.Any(a => a.AttributeType == typeof(DbInfo)))
            {
                var originalResult = property.GetValue(result);
                var compResult = property.GetValue(convertedCompResult);
                // A null original passes even when the rebuilt value is not null. Because of
                // left-to-right evaluation, StoresSameData runs only for a non-null original whose
                // Equals failed, such as two ImageSource objects decoded from identical bytes.
                if (originalResult == null || originalResult.Equals(compResult) || StoresSameData(property, result, convertedCompResult))
                    testResult.Add("Passed: " + property?.Name);
                else
                    testResult.Add("Failed: " + property?.Name);
            }

        return !testResult.Any(r => r.StartsWith("Failed"));
    }

    /// <summary>
    /// Whether the property stores the same components in both results. An image, an image list or plot data comes
    /// back from its file as a new object, so it is compared by what it stores.
    /// </summary>
    private static bool StoresSameData(PropertyInfo property, CompositeResult original, CompositeResult rebuilt)
    {
        // The ! holds because the only caller reaches this method for properties it has already
        // filtered on DbInfo.
        var dbInfo = property.GetCustomAttribute<DbInfo>()!;
        MeasurementComponent originalData = new(), rebuiltData = new();
        AddValue(originalData, dbInfo, property, original);
        AddValue(rebuiltData, dbInfo, property, rebuilt);
        // Both sides go through AddValue, so images are compared as their PNG bytes and plot data
        // as its JSON bytes. A null rebuilt value adds no component, leaving Components null, so
        // it serializes differently from a non-null original.
        return JsonConvert.SerializeObject(originalData.Components) == JsonConvert.SerializeObject(rebuiltData.Components);
    }

    /// <summary>
    /// Builds a new result and returns it only when both the metadata pass and the component pass
    /// succeed. With includeFiles false, file and file-collection components are skipped and those
    /// properties keep their defaults. Metadata properties are filled only from the
    /// MeasurementMeta, since the component pass runs with includingMeta false.
    /// </summary>
    [Log]
    public static CompositeResult? ConvertToResult(MeasurementMeta measurementMeta, MeasurementComponent measurementComponent, bool includeFiles = true)
    {
        var result = new CompositeResult();
        var measurementMetaParsed = PopulateResultFromMeasurementMeta(measurementMeta, result);
        var measurementComponentParsed = PopulateResultFromMeasurementComponents(measurementComponent, result, includeFiles: includeFiles);
        return measurementMetaParsed && measurementComponentParsed ? result : null;
    }

    /// <summary>
    /// Fills an existing result instead of creating one, always including files, and ignores both
    /// success flags. A failed pass can therefore leave resultIn partly filled with nothing telling
    /// the caller.
    /// </summary>
    [Log]
    public static void ConvertToResult(MeasurementMeta measurementMeta, MeasurementComponent measurementComponent, CompositeResult resultIn)
    {
        PopulateResultFromMeasurementMeta(measurementMeta, resultIn);
        PopulateResultFromMeasurementComponents(measurementComponent, resultIn);
    }

    /// <summary>
    /// Builds the component tree for every DbInfo property with a non-null value, metadata
    /// properties included. The root is a Composite carrying the result's SourceId and its
    /// DateCreated in UTC. Null-valued properties are skipped before DbLocationId is checked, so a
    /// missing DbLocationId throws only when that property holds a value.
    /// </summary>
    public static MeasurementComponent ConvertToMeasurementComponent(CompositeResult result)
    {
        var newResultProperties = result.GetType().GetProperties();

        var measurementComponent = new MeasurementComponent
        {
            Type = MeasurementTypes.Composite,
            SourceIdentifier = result.SourceId,
            SourceTimestamp = result.DateCreated.ToUniversalTime()
        };

        foreach (var property in newResultProperties)
        {
            if (property.CustomAttributes.Any(a => a.AttributeType == typeof(DbInfo))
                && property.GetValue(result) != null)
            {
                var dbInfoAttribute = property.GetCustomAttribute<DbInfo>();
                if (dbInfoAttribute != null)
                {
                    var dbLocationId = dbInfoAttribute.DbLocationId;
                    var hierarchies = dbInfoAttribute.HierarchicalContainers;

                    if (dbLocationId != null)
                    {
                        if (hierarchies != null)
                        {
                            // Walks HierarchicalContainers from the root, reusing an existing
                            // child with the same name at each level and creating a Composite
                            // otherwise. For example, two properties whose containers are A then B
                            // both land in the same A/B node, because the second walk finds the
                            // nodes the first one created.
                            var currentComponent = measurementComponent;

                            foreach (var hierarchyComponent in hierarchies)
                                if (currentComponent.Components != null && currentComponent.Components.Any(c => c.Name == hierarchyComponent))
                                {
                                    currentComponent = currentComponent.Components.First(c => c.Name == hierarchyComponent);
                                }
                                else
                                {
                                    var previousComponent = currentComponent;

                                    currentComponent = new MeasurementComponent
                                    {
                                        Type = MeasurementTypes.Composite,
                                        Name = hierarchyComponent
                                    };

                                    // The new node is attached to its parent before the next name
                                    // is looked up, so later names nest beneath it.
                                    AddComponent(previousComponent, currentComponent);
                                }

                            AddValue(currentComponent, dbInfoAttribute, property, result);
                        }
                        else
                        {
                            // With no containers, the value goes directly under the root.
                            AddValue(measurementComponent, dbInfoAttribute, property, result);
                        }
                    }
                    else
                    {
                        // Aborts the whole conversion, and none of the partly built tree is
                        // returned.
                        throw new ApplicationException("DbLocationId cannot be null or the database will fail.");
                    }
                }
            }
        }

        return measurementComponent;
    }

    /// <summary>
    /// Copies each non-null metadata property onto the MeasurementMeta property whose name equals
    /// its DbLocationName. A name with no such property is skipped without notice, and the two
    /// property types must be assignable or SetValue throws. SourceTimestamp starts as DateCreated
    /// in UTC.
    /// </summary>
    public static MeasurementMeta ConvertToMeasurementMeta(CompositeResult result)
    {
        var newResultProperties = result.GetType().GetProperties().Where(p => p.GetCustomAttribute<DbInfo>()?.IsMetaData ?? false);

        var measurementMeta = new MeasurementMeta
        {
            SourceTimestamp = result.DateCreated.ToUniversalTime()
        };
        foreach (var property in newResultProperties)
        {
            if (property.GetValue(result) != null)
            {
                var dbInfoAttribute = property.GetCustomAttribute<DbInfo>();
                if (dbInfoAttribute != null) measurementMeta.GetType().GetProperty(dbInfoAttribute.DbLocationName)?.SetValue(measurementMeta, property.GetValue(result));
            }
        }

        return measurementMeta;
    }

    /// <summary>
    /// Reverses ConvertToMeasurementMeta: each metadata property of the result receives the value
    /// of the MeasurementMeta property named by its DbLocationName. Null values are copied too, so
    /// a null there overwrites what the result held.
    /// </summary>
    private static bool PopulateResultFromMeasurementMeta(MeasurementMeta measurementMeta, CompositeResult result)
    {
        var newResultProperties = result.GetType().GetProperties().Where(p => p.GetCustomAttribute<DbInfo>()?.IsMetaData ?? false);
        var realPropsInInput = measurementMeta.GetType().GetProperties();
        if (newResultProperties != null)
        {
            foreach (var property in newResultProperties)
            {
                var dbInfoAttribute = property.GetCustomAttribute<DbInfo>();
                var matchingProps = realPropsInInput.Where(p => p.Name == dbInfoAttribute?.DbLocationName);
                // Returns false when the MeasurementMeta type exposes more than one property with
                // that name, and properties already set before that point stay set.
                if (matchingProps.Count() > 1)
                {
                    RLog.Fatal("DbLocationName cannot be set to the same for more than one meta property or the database will fail.");
                    return false;
                }

                var matchingProp = matchingProps.FirstOrDefault();
                if (matchingProp != null) result.GetType().GetProperty(property.Name)?.SetValue(result, matchingProp.GetValue(measurementMeta));
            }

            // True means no ambiguous name was found, not that any value was copied.
            return true;
        }

        return false;
    }

    /// <summary>
    /// Flattens the tree into leaves, passes each leaf through the migrator, finds the single
    /// result property whose DbLocationId equals the leaf's SourceIdentifier, and writes the
    /// decoded value. Returns false when the root has no Components or when a leaf matches two
    /// properties; leaves already handled stay written. Leaves with no matching property are only
    /// logged.
    /// </summary>
    public static bool PopulateResultFromMeasurementComponents(MeasurementComponent measurementComponent, CompositeResult result, bool includingMeta = false, bool includeFiles = true)
    {
        var originalProperties = result.GetType().GetProperties().ToList();
        var components = RecursivelyGetNonCompositeComponents(measurementComponent);
        MeasurementComponentMigration migrator = new MeasurementComponentMigration();

        if (components != null)
        {
            foreach (var component in components)
            {
                migrator.Migrate(component);

                // The comparison uses the null-propagated DbLocationId, so a leaf with a null
                // SourceIdentifier also equals every property that lacks DbInfo. Two or more such
                // properties make that leaf count as ambiguous.
                var matchingProperties = originalProperties.Where(p => p.GetCustomAttribute<DbInfo>()?.DbLocationId == component.SourceIdentifier).ToList();
                if (matchingProperties.Count > 1)
                {
                    RLog.Fatal("DbLocationId cannot be set to the same for more than one property or the database will fail.");
                    return false;
                }

                var matchingProperty = matchingProperties.FirstOrDefault();
                // Non-metadata properties always pass this test, while metadata properties pass
                // only when includingMeta is true. A property without DbInfo yields null for
                // IsMetaData and fails both comparisons.
                if (matchingProperty != null &&
                    (matchingProperty.GetCustomAttribute<DbInfo>()?.IsMetaData == includingMeta ||
                     matchingProperty.GetCustomAttribute<DbInfo>()?.IsMetaData == false)
                    )
                {
                    switch (component.Type)
                    {
                        // Stored values are assigned as they are, so they must already fit the
                        // property type or SetValue throws. A null value skips the leaf and keeps
                        // the property's current value.
                        case MeasurementTypes.Single:
                        {
                            var data = component.Data;
                            if (data?.Value == null) continue;
                            var property = result.GetType().GetProperty(matchingProperty.Name);
                            if (property == null) continue;
                            property.SetValue(result, component.Data.Value);
                            break;
                        }
                        // When includeFiles is false, a File leaf falls through to default, which
                        // ignores it because it is not a FileCollection.
                        case MeasurementTypes.File when includeFiles:
                        {
                            var file = ConvertFileComponent(component, matchingProperty);
                            if (file == null) continue;
                            var property = result.GetType().GetProperty(matchingProperty.Name);
                            if (property == null) continue;
                            property.SetValue(result, file);
                            break;
                        }
                        default:
                        {
                            // Only a FileCollection with children continues. Its child files are
                            // decoded one by one, and children whose Data is not binary file data
                            // are dropped, so the list can be shorter than the stored collection.
                            if (component is not { Type: MeasurementTypes.FileCollection, Components: not null }) continue;
                            var files = new List<object>();
                            foreach (var childComponent in component.Components)
                                if (childComponent.Type == MeasurementTypes.File && includeFiles)
                                {
                                    var file = ConvertFileComponent(childComponent, matchingProperty);
                                    if (file != null) files.Add(file);
                                }

                            // The list is assigned only to a List<ImageSource> property and only
                            // when at least one file decoded, so an empty collection or one with
                            // files excluded leaves the property untouched.
                            if (files.Count > 0 &&
                                matchingProperty.PropertyType == typeof(List<ImageSource>))
                            {
                                var property = result.GetType().GetProperty(matchingProperty.Name);
                                if (property == null) continue;
                                property.SetValue(result, files.Cast<ImageSource>().ToList());
                            }

                            break;
                        }
                    }
                }

                // Runs after the switch, so it reports leaves that matched no property at all, not
                // leaves skipped by the metadata filter.
                if (matchingProperty == null)
                    RLog.Error("Could not find a property that matched with a DbLocationId that matches the component. Name: " + component.Name + ", SourceIdentifier: " + component.SourceIdentifier);
            }

            // True even when some leaves matched nothing.
            return true;
        }

        return false;
    }

    /// <summary>
    /// Collects leaves depth-first, descending only into Composite nodes, so a FileCollection
    /// counts as one leaf and its child files are never returned on their own. For example, root[a,
    /// X[b, Y], c], with X and Y composite and Y lacking Components, gives [a, b, c]. Null is
    /// returned only for a node without Components, and an inner composite without them contributes
    /// nothing.
    /// </summary>
    private static List<MeasurementComponent>? RecursivelyGetNonCompositeComponents(MeasurementComponent parentComponent)
    {
        var components = new List<MeasurementComponent>();
        if (parentComponent.Components == null) return null;
        foreach (var component in parentComponent.Components)
        {
            if (component.Type == MeasurementTypes.Composite)
            {
                var childComponents = RecursivelyGetNonCompositeComponents(component);
                if (childComponents != null)
                    components.AddRange(childComponents);
            }
            else
            {
                components.Add(component);
            }
        }

        return components;
    }

    /// <summary>
    /// Chooses the stored form from the property's declared type. A single image becomes one PNG
    /// File, an image list a FileCollection of PNGs, _3DPlotData a JSON File, and anything else a
    /// Single holding the raw value. The casts do not check for null, but each Add method returns
    /// without adding anything when its value is null.
    /// </summary>
    private static void AddValue(MeasurementComponent parentComponent, DbInfo dbInfo, PropertyInfo property, CompositeResult result)
    {
        if (property.PropertyType == typeof(ImageSource))
            AddImage(parentComponent, dbInfo.DbLocationId, dbInfo.DbLocationName, (ImageSource)property.GetValue(result)!);
        else if (property.PropertyType == typeof(List<ImageSource>))
            AddImages(parentComponent, dbInfo.DbLocationId, dbInfo.DbLocationName, (List<ImageSource>)property.GetValue(result)!);
        else if (property.PropertyType == typeof(_3DPlotData))
            AddFile(parentComponent, dbInfo.DbLocationId, dbInfo.DbLocationName, property.GetValue(result), typeof(_3DPlotData));
        else
            AddSingleValue(parentComponent, dbInfo.DbLocationId, dbInfo.DbLocationName, property.GetValue(result));
    }

    /// <summary>
    /// The value object is stored unconverted under the property's DbLocationId and DbLocationName.
    /// </summary>
    private static void AddSingleValue(MeasurementComponent parentComponent, string valueId, string valueName, object? value)
    {
        if (value == null) return;
        var singleValueComponent = new MeasurementComponent
        {
            Type = MeasurementTypes.Single,
            SourceIdentifier = valueId,
            Name = valueName,
            Data = new SingleMeasurementData
            {
                Value = value
            }
        };

        parentComponent.Components ??= [];
        parentComponent.Components.Add(singleValueComponent);
    }

    /// <summary>
    /// Encodes the image as a single-frame PNG. The cast requires a BitmapSource, so any other kind
    /// of ImageSource throws InvalidCastException. FileIdentifier stays null and the file name is
    /// the DbLocationName.
    /// </summary>
    private static void AddImage(MeasurementComponent parentComponent, string valueId, string valueName, ImageSource imageSource)
    {
        if (imageSource == null) return;
        using var memoryStream = new MemoryStream();
        var encoder = new PngBitmapEncoder();
        var frame = BitmapFrame.Create((BitmapSource)imageSource);
        encoder.Frames.Add(frame);
        encoder.Save(memoryStream);

        var fileValueComponent = new MeasurementComponent
        {
            Type = MeasurementTypes.File,
            SourceIdentifier = valueId,
            Name = valueName,
            Data = new FileBinaryData
            {
                FileIdentifier = null,
                Filename = valueName,
                BinaryData = memoryStream.ToArray(),
                MimeType = "image/png"
            }
        };

        parentComponent.Components ??= [];
        parentComponent.Components.Add(fileValueComponent);
    }

    /// <summary>
    /// Serializes the object as JSON with the given declared type into UTF-8 bytes, which
    /// ConvertFileComponent later reads back with a UTF-8 reader into the property's type.
    /// </summary>
    private static void AddFile(MeasurementComponent parentComponent, string valueId, string valueName, object? reference, Type type)
    {
        if (reference == null) return;
        var test = new JsonSerializer();
        var ms = new MemoryStream();
        using (var stuff = new StreamWriter(ms, Encoding.UTF8))
        {
            test.Serialize(stuff, reference, type);
        }

        // The using block has already disposed the writer, flushing its buffer into the
        // MemoryStream, and ToArray still works on the closed stream.
        var fileValueComponent = new MeasurementComponent
        {
            Type = MeasurementTypes.File,
            SourceIdentifier = valueId,
            Name = valueName,
            Data = new FileBinaryData
            {
                FileIdentifier = null,
                Filename = valueName,
                BinaryData = ms.ToArray(),
                MimeType = "application/octet-stream"
            }
        };

        parentComponent.Components ??= [];
        parentComponent.Components.Add(fileValueComponent);
    }

    /// <summary>
    /// Wraps the encoded images in one FileCollection that carries the DbLocationId. The child File
    /// components have no SourceIdentifier or Name, so they are only read back through this
    /// collection. The index counts encoded images only, so [img, null, img] gives names ending _0
    /// and _1.
    /// </summary>
    private static void AddImages(MeasurementComponent parentComponent, string valueId, string valueName, List<ImageSource> imageSources)
    {
        if (imageSources == null) return;
        var currentImage = 0;
        var parentComponentForImages = new MeasurementComponent
        {
            Type = MeasurementTypes.FileCollection,
            SourceIdentifier = valueId,
            Name = valueName
        };

        foreach (var imageSource in imageSources)
            if (imageSource != null)
            {
                using var memoryStream = new MemoryStream();
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create((BitmapSource)imageSource));
                encoder.Save(memoryStream);

                var fileValueComponent = new MeasurementComponent
                {
                    Type = MeasurementTypes.File,
                    Data = new FileBinaryData
                    {
                        FileIdentifier = null,
                        Filename = valueName + "_" + currentImage,
                        BinaryData = memoryStream.ToArray(),
                        MimeType = "image/png"
                    }
                };

                parentComponentForImages.Components ??= [];
                parentComponentForImages.Components.Add(fileValueComponent);
                currentImage++;
            }

        // An empty list, or one holding only nulls, adds no collection at all, which the reading
        // side treats as a missing value.
        if (parentComponentForImages.Components != null)
        {
            parentComponent.Components ??= [];
            parentComponent.Components.Add(parentComponentForImages);
        }
    }

    /// <summary>
    /// Used for hierarchy container nodes; a null child is ignored.
    /// </summary>
    private static void AddComponent(MeasurementComponent parentComponent, MeasurementComponent childComponent)
    {
        if (childComponent == null) return;
        parentComponent.Components ??= [];
        parentComponent.Components.Add(childComponent);
    }

    /// <summary>
    /// Decodes one stored file for the given property. Image properties, including the element
    /// files of an image list, go through SharedImageManipulation.LoadImage. Any other type is read
    /// as UTF-8 JSON into the property's declared type, matching what AddFile wrote. Data that is
    /// not FileBinaryData gives null.
    /// </summary>
    private static object? ConvertFileComponent(MeasurementComponent component, PropertyInfo matchingProperty)
    {
        if (component.Data is FileBinaryData fileBinaryData)
        {
            if (matchingProperty.PropertyType == typeof(ImageSource) || matchingProperty.PropertyType == typeof(List<ImageSource>))
                return SharedImageManipulation.LoadImage(fileBinaryData.BinaryData);

            var serializer = new JsonSerializer();
            using var fs = new StreamReader(new MemoryStream(fileBinaryData.BinaryData), Encoding.UTF8);
            var deserialized = serializer.Deserialize(fs, matchingProperty.PropertyType);
            return deserialized;
        }

        return null;
    }
}
