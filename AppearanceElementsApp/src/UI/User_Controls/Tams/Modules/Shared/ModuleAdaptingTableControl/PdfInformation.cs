/*
 * Holds report metadata; each property carries a PdfCover attribute pairing a section, General or
 * Company, with a label.
 */
using PdfExport.Attributes;
using System;


namespace AppearanceElementsApp.UI.User_Controls.Tams.Modules.Shared.ModuleAdaptingTableControl
{


    public record PdfInformation()
    {
        /// <summary>
        /// DateTime is a value type, so an unset Date stays DateTime.MinValue.
        /// </summary>
        [PdfCover("General","Report Date")] public DateTime  Date        { get; set; }
        [PdfCover("General","Name")]        public string?  Name        { get; set; }

        [PdfCover("Company", "Name")]       public string?  CompanyName { get; set; }
        [PdfCover("Company", "Address")]    public string?  CompanyAddress { get; set; }
    }
}
