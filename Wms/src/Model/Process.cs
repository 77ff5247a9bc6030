/*
 * A process exchanged as JSON, holding its own field values in Content and its positions in Items.
 * Its other fields mirror Item: key value, type, QR code, title, description, strip color,
 * timestamp, read-only and sync flags, grid description and additional keys. LocalDatabaseItem can
 * store one as JSON in its SerializedProcess column.
 */
using System;
using System.Collections.Generic;
using Common.Core.Tools;
using Newtonsoft.Json;

namespace Wms.Model
{
    public class Process
    {
        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("KEYVALUE")]
        public string KeyValue { get; set; }

        [JsonProperty("TYPE")]
        public string Type { get; set; }

        [JsonProperty("QRCODE")]
        public string QrCode { get; set; }

        [JsonProperty("DESCRIPTION")]
        public string Description { get; set; }

        [JsonProperty("CONTENT")]
        public ObservableDictionary<string, object> Content { get; set; }

        [JsonProperty("AUTOCOMPLETECONTENT")]
        public Dictionary<object, object> AutoCompleteContent { get; set; } = new Dictionary<object, object>();

        [JsonProperty("TITLE")]
        public string Title { get; set; }

        [JsonProperty("ISREADONLY")]
        public bool IsReadOnly { get; set; }

        [JsonProperty("ITEMS")]
        public List<Item> Items { get; set; }

        [JsonProperty("TIMESTAMP")]
        public DateTime TimeStamp { get; set; }

        [JsonProperty("STRIPHEXCOLOR")]
        public string StripHexColor { get; set; }

        /// <summary>
        /// No JsonProperty, so it is serialized under its own name.
        /// </summary>
        public bool IsSync { get; set; }

        [JsonProperty("DESCRIPTIONINGRID")]
        public List<FieldDescriptionInGrid> DescriptionInGrid { get; set; }

        [JsonProperty("ADDITIONALKEYS")]
        public Dictionary<string, object> AdditionalKeys { get; set; }

        /// <summary>
        /// Конструктор процесса
        /// </summary>
        public Process()
        {
            // Gives every new Process an empty Content, which the LocalDatabaseItem Process setter
            // needs in order to subscribe to it.
            Content = new ObservableDictionary<string, object>();
        }
    }
}
