/*
 * Tests two helpers: AttributeHelper.GetCoverProperties, which groups PdfCover-marked values by
 * section, and GetAllWithType, which collects components of one type from a component tree.
 */
using Jalsavo.DataVault.Entities.Business.Measurements;
using PdfExport.Helpers;

namespace PdfExport.Tests;

public class RulesTests
{
    [Fact]
    public void The_cover_lists_attributed_values_by_section_and_leaves_out_missing_ones()
    {
        // A null Name and an empty CompanyAddress must both be dropped. NotOnTheCover has a value
        // but no attribute, so it must be dropped too.
        var information = ReportData.Information with { Name = null, CompanyAddress = "", NotOnTheCover = "x" };

        var cover = AttributeHelper.GetCoverProperties(information);

        // Assert.Equal compares the keys in order, so the sections must follow the order of the
        // properties.
        Assert.Equal(["General", "Company"], cover.Keys);
        Assert.Equal([new CoverProperty("Report Date", information.Date)], cover["General"]);
        // The label is "Name" here as well, because labels belong to their section rather than to
        // the property.
        Assert.Equal([new CoverProperty("Name", "ACME Coatings")], cover["Company"]);
    }

    [Fact]
    public void GetAllWithType_looks_into_nested_measurements_and_composites_but_not_into_other_components()
    {
        MeasurementComponent Single(string name) => new() { Type = MeasurementTypes.Single, Name = name };
        var root = new MeasurementComponent
        {
            Type = MeasurementTypes.Single,
            Components =
            [
                Single("a"),
                new MeasurementComponent { Type = MeasurementTypes.Measurement, Components = [Single("b"), new MeasurementComponent { Type = MeasurementTypes.Colour, Name = "c" }] },
                new MeasurementComponent { Type = MeasurementTypes.Composite, Components = [Single("c")] },
                new MeasurementComponent { Type = MeasurementTypes.FileCollection, Components = [Single("hidden")] },
                new MeasurementComponent { Type = MeasurementTypes.Measurement }
            ]
        };

        // The root is Single too but is not returned. The Colour "c" is not Single, and "hidden"
        // under the FileCollection is never reached, so only the Composite's "c" supplies the
        // third name.
        Assert.Equal(["a", "b", "c"], root.GetAllWithType(MeasurementTypes.Single).Select(component => component.Name));
        // A component with no children gives an empty result rather than failing.
        Assert.Empty(new MeasurementComponent().GetAllWithType(MeasurementTypes.Single));
    }
}
