/*
 * Defines a module type that passes its identifier, names, calibrations and grid columns to
 * ModuleBase, plus a shared default instance with a fixed identifier.
 */
using System;
using System.Collections.ObjectModel;
using AppearanceElementsApp.Models.Enums;
using Syncfusion.UI.Xaml.Grid;

namespace AppearanceElementsApp.Models.ID
{
    public class IdModule : ModuleBase
    {


        /// <summary>
        /// Created once, using IdModuleIds.Id with empty algorithms, calibrations and columns.
        /// </summary>
        public static IdModule Default { get; } = new IdModule(IdModuleIds.Id
            , "StandardMeasurement", "Standard Measurement"
            , new ObservableCollection<TamsAlgorithmIds>()
            , Array.Empty<CalibrationProperties>()
             , new Syncfusion.UI.Xaml.Grid.Columns
            {

            });

        public IdModule(Guid guid, string name, string displayName, ObservableCollection<TamsAlgorithmIds> availableAlgorithmIds, CalibrationProperties[] availableCalibrations, Columns availableColumns) : base(guid, name, displayName, availableCalibrations, availableColumns)
        {
        }


    }


    public struct IdModuleIds
    {
        /// <summary>
        /// Each read builds a new Guid from one literal, so all values compare equal.
        /// </summary>
        public static Guid Id => new Guid("ef4be6b6-30d5-4ab4-bdd4-e2607f0a2b4f");

    }



}
