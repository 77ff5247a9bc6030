/*
 * Describes one form field as sent in JSON with upper-case keys: its code and alias, display name,
 * type string, flags for required, remembered, scannable, searchable, visible and enabled, and
 * grid and size data. Lists of these arrive in ContentFieldsRequestResult and in the per-type
 * property dictionaries of the collection results, and ProcessProperties and ProcessItemProperties
 * hold them as Fields.
 */
using Newtonsoft.Json;
using Common.Core.Model;

namespace Wms.Model
{
    public class ContentField
    {
        [JsonProperty("CODE")]
        public string Code { get; set; }
		/// <summary>
		/// Read from the JSON key FIELDALIAS, the same key FilterField uses for FieldAlias.
		/// </summary>
		[JsonProperty("FIELDALIAS")]
        public string FieldsAlias { get; set; }
        [JsonProperty("DISPLAYNAME")]
        public string DisplayName { get; set; }
        [JsonProperty("TYPE")]
        public string Type { get; set; }
        [JsonProperty("REQUIRED")]
        public bool Required { get; set; }
        [JsonProperty("REMEMBER")]
        public bool Remember { get; set; }
        [JsonProperty("CANSCANQR")]
        public bool CanScanQr { get; set; }
        [JsonProperty("CANSEARCH")]
        public bool CanSearch { get; set; }
        [JsonProperty("HORIZONTALORDER")]
        public int HorizontalOrder { get; set; }
        [JsonProperty("VERTICALORDER")]
        public int VerticalOrder { get; set; }
        [JsonProperty("LENGTH")]
        public int Length { get; set; }
        [JsonProperty("PRECISION")]
        public int Precision { get; set; }
        [JsonProperty("VISIBLE")]
        public bool Visible { get; set; }
        [JsonProperty("VISIBLEINDESCRIPTION")]
        public bool VisibleInDescription { get; set; }
        [JsonProperty("VISIBLEONEDIT")]
        public bool VisibleOnEdit { get; set; }
        [JsonProperty("ENABLED")]
        public bool Enabled { get; set; }
        /// <summary>
        /// Kept as object, so the runtime type of the value depends on what the JSON holds.
        /// </summary>
        [JsonProperty("DEFAULTVALUE")]
        public object DefaultValue { get; set; }
        [JsonProperty("DATETIMEFORMAT")]
        public FieldDateFormat DateTimeFormat { get; set; }
        [JsonProperty("COLINDEX")]
        public int ColumnIndex { get; set; }
        [JsonProperty("ROWINDEX")]
        public int RowIndex { get; set; }
    }
}
