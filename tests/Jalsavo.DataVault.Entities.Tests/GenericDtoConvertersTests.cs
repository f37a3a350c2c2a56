/*
 * Maps a measurement and its meta to generic DTOs and back. The measurement carries a source,
 * typed metadata, an array value and a file. The test checks the DTO shapes and that the returned
 * entities equal the originals.
 */
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Converters;

namespace Jalsavo.DataVault.Entities.Tests;

public class GenericDtoConvertersTests
{
    [Fact]
    public void A_measurement_maps_to_generic_dtos_and_back()
    {
        var tuple = new MeasurementComponentMetaTuple
        {
            Meta = new MeasurementMeta { MeasurementIdentifier = "m", Project = "Paint", Index = 3, Tags = ["red"], MeasurementType = MeasurementTypes.Composite },
            Component = new MeasurementComponent
            {
                Type = MeasurementTypes.Composite,
                Source = new MeasurementSource { DeviceIdentifier = "RTS123" },
                Metadata = new Metadata<MeasurementComponent> { Unit = "GU", Environment = new MeasurementComponent { Name = "Temperature" } },
                Components =
                [
                    new() { Type = MeasurementTypes.Array, Name = "Curve", Data = new SingleMeasurementData { Value = new List<double> { 1.5, 2.5 } } },
                    new()
                    {
                        Type = MeasurementTypes.File, Name = "Surface", Data = new FileBinaryData
                        {
                            Filename = "s.png", BinaryData = [1, 2], HashData = new HashData { Algorithm = HashAlgorithms.Sha256, Hash = "ab" },
                            Metadata = new FileMetadata { Author = "lab" }
                        }
                    }
                ]
            }
        };

        var dto = tuple.ToGenericDto();
        var curveDto = Assert.IsType<SingleMeasurementDataGenericDto>(dto.Component.Components[0].Data);
        // A list value is stored as JSON text together with its runtime type's full name, which
        // the reverse mapping uses to rebuild a List<double>.
        Assert.Equal(("[1.5,2.5]", typeof(List<double>).FullName), (curveDto.SerializedValue, curveDto.ValueType));
        Assert.IsType<FileBinaryDataGenericDto>(dto.Component.Components[1].Data);

        var back = dto.ToEntity();
        // Record equality compares Tags by reference, so the returned Tags are swapped in for this
        // comparison and their content is checked on the next line.
        Assert.Equal(tuple.Meta with { Tags = back.Meta.Tags }, back.Meta);
        Assert.Equal(["red"], back.Meta.Tags);
        Assert.Equal(tuple.Component.Source, back.Component.Source);
        var metadata = Assert.IsType<Metadata<MeasurementComponent>>(back.Component.Metadata);
        // Environment is not typed as a measurement component, hence the cast to read its name.
        Assert.Equal(("GU", "Temperature"), (metadata.Unit, ((MeasurementComponent)metadata.Environment).Name));
        Assert.Equal([1.5, 2.5], Assert.IsType<List<double>>(back.Component.Components[0].Data.Value));
        var file = Assert.IsType<FileBinaryData>(back.Component.Components[1].Data);
        Assert.Equal([1, 2], file.BinaryData);
        // BinaryData is an array and is also compared by reference, so the same swap lets the file
        // record's other members, hash and metadata included, be compared by value.
        Assert.Equal(((FileBinaryData)tuple.Component.Components[1].Data) with { BinaryData = file.BinaryData }, file);
    }
}
