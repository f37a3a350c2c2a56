namespace AppearanceElementsApp.UI.User_Controls.Aesthetix.Modules
{
    /// <summary>
    /// Multi measure pages states
    /// </summary>
    public enum MultiMeasureStates 
    { 
        /// <summary>
        /// Idle state
        /// </summary>
        Idle,

        /// <summary>
        /// Measuring ongoing
        /// </summary>
        Running,

        /// <summary>
        /// Stopping the measurement
        /// </summary>
        Stopping 
    }
}
