/*
 * Base for modules that holds a fixed Guid, name and display name, together with the calibrations
 * and grid columns the module offers. AvailableCalibrations is the only settable one.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Syncfusion.UI.Xaml.Grid;
using System;

namespace AppearanceElementsApp.Models
{
    public abstract class ModuleBase : ObservableObject
    {
        /// <summary>
        /// This is a public field rather than a property, so setting it raises no change
        /// notification.
        /// </summary>
        public bool IsLicenceValid = false;
        
        protected ModuleBase(Guid guid, string name, string displayName, CalibrationProperties[] availableCalibrations, Columns availableColumns)
        {
            Guid = guid;
            Name = name;
            DisplayName = displayName;
            AvailableCalibrations = availableCalibrations;
            AvailableColumns = availableColumns;
        }

        public Guid Guid { get; }
        public string Name { get; }
        public string DisplayName { get; }
        public CalibrationProperties[] AvailableCalibrations { get; set; }
        public Columns AvailableColumns { get; }
    }
}
