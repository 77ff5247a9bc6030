/*
 * Describes one filterable field as read from JSON: filter id, the process and item ids it belongs
 * to, table name, field code and alias, display name, type string, date format and default value.
 * ProcessProperties and ProcessItemProperties hold lists of these as FilterFields.
 */
using Newtonsoft.Json;

namespace Wms.Model
{
    public class FilterField
    {
        [JsonProperty("FILTERID")]
        public int FilterId { get; set; }
        [JsonProperty("PROCESSID")]
        public string ProcessId { get; set; }
        [JsonProperty("ITEMID")]
        public string ItemId { get; set; }
        [JsonProperty("TABLENAME")]
        public string TableName { get; set; }
        [JsonProperty("FIELDCODE")]
        public string FieldCode { get; set; }
        [JsonProperty("FIELDALIAS")]
        public string FieldAlias { get; set; }
        [JsonProperty("DISPLAYNAME")]
        public string DisplayName { get; set; }
        [JsonProperty("TYPE")]
        public string Type { get; set; }
        [JsonProperty("DATETIMEFORMAT")]
        public FieldDateFormat DateTimeFormat { get; set; }
        /// <summary>
        /// The JSON key is DEFAULTVAL, not DEFAULTVALUE as in ContentField.
        /// </summary>
        [JsonProperty("DEFAULTVAL")]
        public object DefaultValue { get; set; }
    }
}
