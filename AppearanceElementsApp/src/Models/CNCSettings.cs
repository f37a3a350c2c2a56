/*
 * Plain holder of job profiles, the chosen bed and profile, and optional offsets.
 */
using System.Collections.Generic;

namespace AppearanceElementsApp.Models
{
    public class CNCSettings
    {
        public List<JobProfiles2D> Profiles = new List<JobProfiles2D>();

        /// <summary>
        /// Both offsets stay null until assigned.
        /// </summary>
        public int? OffsetX = null;

        public int? OffsetY = null;

        public BedTypes2D SelectedBed;

        public JobProfiles2D SelectedProfile;

    }
}
