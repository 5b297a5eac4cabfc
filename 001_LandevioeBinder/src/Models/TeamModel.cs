using System;
using Newtonsoft.Json;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Contains information about an eBinder team
    /// </summary>
    public class TeamModel
    {
        /// <summary>
        /// Id of the team
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Name of the team
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Creation date
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Amount of users the team has
        /// </summary>
        [JsonProperty("userCount")]
        public int UserCount { get; set; }

        /// <summary>
        /// Amount of binders the team has
        /// </summary>
        [JsonProperty("binderCount")]
        public int BinderCount { get; set; }

        /// <summary>
        /// The team's settings
        /// </summary>
        [JsonProperty("settings")]
        public TeamSettingsModel Settings { get; set; }

        /// <inheritdoc />
        public TeamModel()
        {
            // Starts with empty settings so Settings and Settings.Printer are not null when the
            // reply omits them.
            Settings = new TeamSettingsModel();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Shows a team as its name followed by its id in brackets, for example "Site A (42)".
            return $"{Name} ({Id})";
        }
    }

    /// <summary>
    /// Contains information about a team's settings
    /// </summary>
    public class TeamSettingsModel
    {
        /// <summary>
        /// Timezone offset in minutes
        /// </summary>
        [JsonProperty("stdTimezoneOffsetMin")]
        public int StdTimezoneOffsetMin { get;set; }

        /// <summary>
        /// String representaiton of timezone
        /// </summary>
        [JsonProperty("timezone")]
        public string Timezone { get;set; }

        /// <summary>
        /// Printer settings
        /// </summary>
        [JsonProperty("printer")]
        public PrinterSettingsModel Printer { get; set; }

        /// <summary>
        /// Contains information about a team's settings
        /// </summary>
        public TeamSettingsModel()
        {
            // Starts with empty printer settings so Printer is not null when the reply omits it.
            Printer = new PrinterSettingsModel();
        }
    }

    /// <summary>
    /// Contains information about a team's printer settings
    /// </summary>
    public class PrinterSettingsModel
    {
        /// <summary>
        /// Binder id of upload binder
        /// </summary>
        [JsonProperty("uploadBinderId")]
        public string UploadBinderId { get; set; }
    }
}
