using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Optimap;
using AppearanceElementsApp.Models.Tams;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using System.ComponentModel;

namespace AppearanceElementsApp.Models
{
    public partial class User : ObservableObject
    {
        /// <summary>
        /// Only the display name is required; every other setting starts from the initializers
        /// below.
        /// </summary>
        public User(string displayName)
        {
            DisplayName = displayName;
            // New users always start as User; Admin or Developer must be assigned afterwards.
            Privilege = UserPrivileges.User;
        }

        /// <summary>
        /// A fresh Guid is created for each construction; a value set later through the public
        /// setter replaces it.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
        [ObservableProperty] private UserPrivileges _privilege;
        [ObservableProperty] private string _username;
        [ObservableProperty, PasswordPropertyText] private string _password;
        [ObservableProperty] private string _displayName;


        /// <summary>
        /// Key is the scale as a whole percent and value the matching multiplier, so 100 pairs with
        /// 1.0.
        /// </summary>
        [ObservableProperty] private KeyValuePair<int, float> _selectedScalePercent = new KeyValuePair<int, float>(100, 1.0f);

        /// <summary>
        /// Settings objects and lists start empty rather than null for a newly constructed user.
        /// </summary>
        [ObservableProperty] private Optimap_User_Settings _optimapUserSettings = new Optimap_User_Settings();

        [ObservableProperty] private List<UserConfiguredAesthetixModule> _userAesthetixModuleSettings = new List<UserConfiguredAesthetixModule>();

        [ObservableProperty] private List<UserConfiguredTamsModule> _userTamsModuleSettings = new List<UserConfiguredTamsModule>();
        [ObservableProperty] private List<FavouriteDeviceInfo> _userFavourites = new List<FavouriteDeviceInfo>();
        [ObservableProperty] private CNCSettings _cNCUserSettings = new CNCSettings();

        /// <summary>
        /// Whether the user wants the boring line to auto center when changing the thickness.
        /// </summary>
        [ObservableProperty]
        private bool _boringThicknessCenterLock = true;

        /// <summary>
        /// What colour the user wants the overlay lines to be when in boring thickness mode.
        /// </summary>
        [ObservableProperty]
        private OverlayLineColour _boringThicknessLineColour = OverlayLineColour.Red;

        /// <summary>
        /// Gets or sets the ratio of the left panel to the right panel in the Tams Lab, Production, and Factory Modes.
        /// </summary>
        [ObservableProperty]
        private double _detailsPanelRatio = 0.4;

        /// <summary>
        /// Gets or sets the ratio of the columns in the details panel (middle Left panel) in the Tams Lab, Production, and Factory Modes.
        /// </summary>
        [ObservableProperty]
        private double _detailsColumnsRatio = 0.5;

        /// <summary>
        /// Gets or sets the ratio between the READ image and processed data of the Boring mode.
        /// </summary>
        [ObservableProperty]
        private double _boringImageDataRatio = 0.4;

        /// <summary>
        /// Gets or sets the ratio between the preview and the results rail.
        /// </summary>
        [ObservableProperty]
        private double _previewResultsRailRatio = 0.62;

        /// <summary>
        /// Some of the overlay colours on the screen can be configured by the user, this model holds the values.
        /// </summary>
        [ObservableProperty]
        private OverlayColourSettings _overlayColours = new OverlayColourSettings();


        /// <summary>
        /// Whether the software should use Dynamic Thresholding (Contrast Enhancement) when doing the line processing.
        /// </summary>
        [ObservableProperty]
        private bool _crossCutAutomaticLineDetection = true;

        /// <summary>
        /// Members are 0, 1 and 2 in this order; Newtonsoft.Json writes enums as these numbers by
        /// default, so reordering changes the meaning of stored values.
        /// </summary>
        public enum UserPrivileges
        {
            User, Admin, Developer
        }

    }
}
