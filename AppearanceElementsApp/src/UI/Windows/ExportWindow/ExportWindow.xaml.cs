/*
 * Lets the user pick an export format by tab and turns the settings on that tab into an export
 * configuration object for the caller. The view model loads saved settings when it is created, and
 * the window then selects the last used tab. Each tab change records the chosen format, and
 * closing the window writes the settings back through the same settings service.
 */
using AppearanceElementsApp.Business.Services;
using CommunityToolkit.Mvvm.ComponentModel;

using System.Windows;
using System.Windows.Controls;

namespace AppearanceElementsApp.UI.Windows.ExportWindow
{
    /// <summary>
    /// Interaction logic for ExportWindow.xaml
    /// </summary>
    public partial class ExportWindow : Window
    {
        /// <summary>
        /// Stays null unless the export button runs while a known format is recorded; the caller
        /// reads it after the window closes.
        /// </summary>
        public ExportConfiguration? Result { get; private set; }
        /// <summary>
        /// Null until OnSelectionChanged records a tab selection.
        /// </summary>
        private ConfigurationType? _configurationType;


        public ExportWindow()
        {
            DataContext = new ExportWindowViewModel();
            InitializeComponent();

            var vm = (ExportWindowViewModel)DataContext;
            // Runs after InitializeComponent because the named tab fields are assigned only then.
            RestoreTab(vm.LastSelectedTab);
        }

        /// <summary>
        /// Settings are saved on every close, whether or not export was pressed, so edited options
        /// and the last tab persist even when the user cancels.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // write to disk now the settings have been changed
            base.OnClosed(e);
            ((ExportWindowViewModel)DataContext).SaveSettings();
        }

        private void RestoreTab(ConfigurationType tab)
        {
            // Any value not listed falls back to the Raa tab.
            TabItem targetTab = tab switch
            {
                ConfigurationType.Csv => CsvTab,
                ConfigurationType.Pdf => PdfTab,
                ConfigurationType.Xyz => XyzTab,
                ConfigurationType.Raa => RaaTab,
                _ => RaaTab,
            };

            targetTab.IsSelected = true;
        }

        private void OnExport(object sender, RoutedEventArgs e)
        {
            var vm = (ExportWindowViewModel)DataContext;

            // With no recorded type, Result stays null and the window just closes.
            switch (_configurationType)
            {
                case ConfigurationType.Csv:
                    Result = new CsvConfiguration(vm.ExportWithAttachments, vm.CsvDelimiter, vm.CsvTimeFormat, vm.CsvDecimalSeparator, vm.CsvFileEncoding);
                    break;
                case ConfigurationType.Xyz:
                    Result = new XyzConfiguration();
                    break;
                case ConfigurationType.Pdf:
                    Result = new PdfConfiguration(vm.ExportWithAttachments, vm.PdfCompanyName, vm.PdfCompanyAddress, vm.PdfMetricSelection);
                    break;
                case ConfigurationType.Raa:
                    Result = new RaaConfiguration();
                    break;
            }

            Close();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors such as combo boxes, so only
            // events raised by a TabControl count; the null check skips events that fire during
            // InitializeComponent, before the named tabs are assigned.
            if (e.OriginalSource is not TabControl || CsvTab == null)
            {
                return;
            }

            // Save selection.
            if (CsvTab.IsSelected)
            {
                _configurationType = ConfigurationType.Csv;
            }
            else if (XyzTab.IsSelected)
            {
                _configurationType = ConfigurationType.Xyz;
            }
            else if (PdfTab.IsSelected)
            {
                _configurationType = ConfigurationType.Pdf;
            }
            else if (RaaTab.IsSelected)
            {
                _configurationType = ConfigurationType.Raa;
            }

            var vm = (ExportWindowViewModel)DataContext;
            // If no tab matched, the enum's default value is stored.
            vm.LastSelectedTab = _configurationType.GetValueOrDefault();
        }
    }

    public partial class ExportWindowViewModel : ObservableObject
    {
        /// <summary>
        /// The same instance serves the load in the constructor and the write in SaveSettings.
        /// </summary>
        private readonly CsvExportSettingsService _settingsService = new();

        public string LocalTimeFormatLabel
        {
            get
            {
                TimeZoneInfo local = TimeZoneInfo.Local;
                TimeSpan baseOffset = local.BaseUtcOffset;
                // The daylight delta comes from the last adjustment rule; with no rules the
                // null-propagated sum falls back to TimeSpan.Zero.
                TimeSpan currentOffset = baseOffset + local.GetAdjustmentRules().LastOrDefault()?.DaylightDelta ?? TimeSpan.Zero;
                // The sign is taken separately and hours and minutes are printed as absolute
                // values, so an offset of -03:30 shows as -03:30 rather than with a minus on each
                // part.
                string offsetSign = baseOffset >= TimeSpan.Zero ? "+" : "-";

                // For a base offset of +01:00 and a last-rule delta of one hour, this returns "ISO
                // 8601, Local (+01:00 / +02:00)".
                if (local.SupportsDaylightSavingTime && currentOffset != baseOffset)
                {
                    string currentSign = currentOffset >= TimeSpan.Zero ? "+" : "-";
                    return $"ISO 8601, Local ({offsetSign}{Math.Abs(baseOffset.Hours):D2}:{Math.Abs(baseOffset.Minutes):D2} / {currentSign}{Math.Abs(currentOffset.Hours):D2}:{Math.Abs(currentOffset.Minutes):D2})";
                }

                return $"ISO 8601, Local ({offsetSign}{Math.Abs(baseOffset.Hours):D2}:{Math.Abs(baseOffset.Minutes):D2})";
            }
        }

        [ObservableProperty]
        private bool _exportWithAttachments = false;

        [ObservableProperty]
        private PdfMetricSelection _pdfMetricSelection;

        [ObservableProperty]
        private string _pdfCompanyName = "";

        [ObservableProperty]
        private string _pdfCompanyAddress = "";

        [ObservableProperty]
        private CsvDelimiter _csvDelimiter;

        [ObservableProperty]
        private CsvTimeFormat _csvTimeFormat;

        [ObservableProperty]
        private CsvDecimalSeparator _csvDecimalSeparator;

        [ObservableProperty]
        private CsvFileEncoding _csvFileEncoding;

        [ObservableProperty]
        private ConfigurationType _lastSelectedTab;

        /// <summary>
        /// Backing fields are assigned directly, so no property-changed notifications fire during
        /// construction.
        /// </summary>
        public ExportWindowViewModel()
        {
            var settings = _settingsService.Load();

            _exportWithAttachments = settings.ExportWithAttachments;
            _pdfMetricSelection = settings.PdfMetricSelection;

            _csvDelimiter = settings.Delimiter;
            _csvTimeFormat = settings.TimeFormat;
            _csvDecimalSeparator = settings.DecimalSeparator;
            _csvFileEncoding = settings.FileEncoding;

            _lastSelectedTab = settings.LastSelectedTab;
        }

        /// <summary>
        /// Company name and address are not written, so they start empty each time the window
        /// opens.
        /// </summary>
        public void SaveSettings()
        {
            var settings = new CsvExportSettings
            {
                ExportWithAttachments = ExportWithAttachments,

                PdfMetricSelection = PdfMetricSelection,

                Delimiter = CsvDelimiter,
                TimeFormat = CsvTimeFormat,
                DecimalSeparator = CsvDecimalSeparator,
                FileEncoding = CsvFileEncoding,

                LastSelectedTab = LastSelectedTab
            };

            _settingsService.Save(settings);
        }
    }
}
