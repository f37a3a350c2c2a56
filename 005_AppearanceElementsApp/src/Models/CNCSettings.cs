using System.Collections.Generic;

namespace AppearanceElementsApp.Models
{
    public class CNCSettings
    {
        public List<JobProfiles2D> Profiles = new List<JobProfiles2D>();

        public int? OffsetX = null;

        public int? OffsetY = null;

        public BedTypes2D SelectedBed;

        public JobProfiles2D SelectedProfile;

        /// <summary>
        /// The address of the CNC table's Duet 2 board, whose web interface takes the G-code (<c>/rr_gcode</c>) and
        /// reports the position (<c>/rr_reply</c>). The default is the board's factory address.
        /// </summary>
        public string BoardAddress = "http://192.168.251.2";

    }
}
