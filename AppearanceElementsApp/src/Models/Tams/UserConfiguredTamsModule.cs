using CommunityToolkit.Mvvm.ComponentModel;
using AppearanceElementsApp.Business.Services.Tams;
using Jalsavo.SeltaVex.Services.Ioc;
using System.Collections.ObjectModel;
using Syncfusion.UI.Xaml.Grid;
using System.Collections.Generic;
using System;
using System.Linq;
using AppearanceElementsApp.Models.Enums;
using Newtonsoft.Json;

namespace AppearanceElementsApp.Models.Tams
{
    public partial class UserConfiguredTamsModule : ObservableObject
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the service is ready when either
        /// constructor calls GetModuleById.
        /// </summary>
        private readonly ITamsModuleService _tamsModuleService = Ioc.Resolve<ITamsModuleService>();

        /// <summary>
        /// Constructor. Creates a new module and also sets all original column hidden values
        /// </summary>
        /// <param name="moduleId">The ID of the module to be created</param>
        public UserConfiguredTamsModule(Guid moduleId)
        {
            ModuleId = moduleId;
            Module = _tamsModuleService.GetModuleById(moduleId);

            // With no module found, ColumnLinks and VisibleColumns stay empty and nothing is
            // built.
            if (Module is not null)
            {
                //Store original column IsHidden values in ColumnLinks property
                GetDefaultColumnLinks(Module);

                //Populate Visible columns based on the column hidden values
                GetVisibleColumnsFromColumnLinks(Module, ColumnLinks);
            }
        }

        /// <summary>
        /// Constructor. Creates a new module for a pre-configured set of column hidden values
        /// </summary>
        /// <param name="moduleId">The ID of the module to be created</param>
        /// <param name="columnLinks">The pre-configured column hidden values</param>
        [JsonConstructor]
        public UserConfiguredTamsModule(Guid moduleId, List<ColumnLink> columnLinks)
        {
            ModuleId = moduleId;
            // Sets the backing field, so no change notification is raised during construction.
            _columnLinks = columnLinks;
            Module = _tamsModuleService.GetModuleById(moduleId);

            if (Module is not null)
            {
                // An empty saved list counts as no saved configuration and falls back to the
                // module's defaults.
                if (ColumnLinks.Count == 0)
                {
                    //Store original column IsHidden values in ColumnLinks property
                    GetDefaultColumnLinks(Module);
                }

                //Populate Visible columns based on the column hidden values
                GetVisibleColumnsFromColumnLinks(Module, ColumnLinks);
            }
        }

        /// <summary>
        /// Populates the Visible columns
        /// </summary>
        /// <param name="module">The module which acts as the template</param>
        /// <param name="columnLinks">The column hidden values which determines the columns for display</param>
        private void GetVisibleColumnsFromColumnLinks(TamsModule module, List<ColumnLink> columnLinks)
        {
            // Iterates a copy because entries are removed inside the loop, and removing from the
            // list being enumerated would throw. The passed list is ColumnLinks, so saved entries
            // for columns the module no longer has are pruned.
            foreach (ColumnLink columnLink in columnLinks.ToList())
            {
                //Attempt to get the column from the module's available columns
                var column = module.AvailableColumns.FirstOrDefault(c => c.MappingName == columnLink.MappingName);

                if (column is null)
                {
                    //Column deosn't exist in module available columns anymore, remove from user configured columns
                    columnLinks.Remove(columnLink);
                    continue;
                }

                //Setting the column's IsHidden value
                column.IsHidden = columnLink.IsHidden;

                //Adding to visible columns
                VisibleColumns.Add(column);
            }
        }

        /// <summary>
        /// Gets the default column hidden values
        /// </summary>
        /// <param name="module">The module which configures the default values</param>
        private void GetDefaultColumnLinks(TamsModule module)
        {
            ColumnLinks.Clear();

            foreach (GridColumn column in module.AvailableColumns)
            {
                ColumnLinks.Add(new ColumnLink(column.MappingName, column.IsHidden));
            }
        }

        /// <summary>
        /// Updates column links based on the visible columns
        /// </summary>
        public void UpdateColumnLinks()
        {
            // Rebuilds from VisibleColumns, so the saved order and hidden state match whatever
            // VisibleColumns holds at the time of the call.
            ColumnLinks.Clear();

            foreach (GridColumn column in VisibleColumns)
            {
                ColumnLinks.Add(new ColumnLink(column.MappingName, column.IsHidden));
            }
        }

        /// <summary>
        /// Unique ID
        /// </summary>
        [ObservableProperty] Guid _moduleId;

        /// <summary>
        /// The module
        /// </summary>
        [ObservableProperty, JsonIgnore] TamsModule _module;

        /// <summary>
        /// The enabled state of the Tams algorithms
        /// </summary>
        [ObservableProperty] ObservableCollection<TamsAlgorithmIds> _activeAlgorithmIds = new();

        /// <summary>
        /// The column hidden values
        /// </summary>
        [ObservableProperty] List<ColumnLink> _columnLinks = new();

        /// <summary>
        /// The columns to be displayed on the DataGrid
        /// Determined by the column hidden values
        /// </summary>
        [ObservableProperty, JsonIgnore] Columns _visibleColumns = new();
    }
}
