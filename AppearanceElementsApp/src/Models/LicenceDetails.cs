/*
 * Holds one licence token's identity, bound hardware and expiry. The constructor copies its
 * arguments, converts the expiry to local time and works out the whole days remaining. IsRedundant
 * is not set by the constructor, so it stays false until a caller changes it. The properties are
 * plain auto-properties, so later changes raise no PropertyChanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace AppearanceElementsApp.Models
{
    public class LicenceDetails : ObservableObject
    {
        /// <summary>
        /// Counts whole days from now until date using TimeSpan.Days, which truncates: 36 hours
        /// ahead gives 1, 20 hours ahead gives 0, and any past date gives 0 instead of a negative
        /// number.
        /// </summary>
        private static int DayDiff(DateTime date) 
        {
            DateTime today = DateTime.Now;
            TimeSpan diff = date - today;
            if (diff.Days <= 0)
            {
                return 0;
            }
            else
            {
                return diff.Days;
            }

        }
        public LicenceDetails(string type, string tokenIdentifier, string name, string moduleId, string serialNumber, string hardwareId, string hostId, DateTime validUntil, bool isValid, string token)
        {
            Type = type;
            TokenIdentifier = tokenIdentifier;
            Name = name;
            ModuleId = moduleId;
            SerialNumber = serialNumber;
            HardwareId = hardwareId;
            HostId = hostId;
            ValidUntilLocal = validUntil.ToLocalTime();
            IsValid = isValid;
            DaysLeft = DayDiff(validUntil);
            Token = token;
        }

        public string Type { get; set; }

        public string Name { get; set; }
        public string ModuleId { get; set; }

        public string SerialNumber { get; set; }
        public string HardwareId { get; set; }
        public string HostId { get; set; }
        public DateTime ValidUntilLocal { get; set; }
        public bool IsValid { get; set; }
        public bool IsRedundant { get; set; }

        public int DaysLeft { get; set; }

        public string Token { get; set; }

        public string TokenIdentifier { get; set; }

    }
}
