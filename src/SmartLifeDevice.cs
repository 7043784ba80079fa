using System.Collections.Generic;

namespace JALNEVEX
{
    /// <summary>
    /// One device of the Smart Life account, as the cloud's device list gives it. Status maps each
    /// data point code to its value; a JSON true/false is held as a bool.
    /// </summary>
    public class SmartLifeDevice
    {
        public string Id { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public bool Online { get; set; }
        public Dictionary<string, object?> Status { get; } = new();

        /// <summary>The text TuyaDeviceSelector shows, e.g. "Sala (ONLINE)".</summary>
        public override string ToString()
        {
            return DisplayName + " (" + LanguageManager.T(Online ? "ONLINE" : "OFFLINE") + ")";
        }
    }
}
