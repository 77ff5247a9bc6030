/*
 * One position of a process, exchanged as JSON and also stored whole as JSON by
 * ItemLocalDatabaseRepository. It links to its document, parent item and additional keys, carries
 * display data, field values in Content, and sync state. LocalDatabaseItem subscribes to the
 * ElementChanged event of Content.
 */
using Common.Core.Tools;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Wms.Model
{
    public class Item
    {
        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("DOCUMENTID")]
        public string DocumentId { get; set; }

        [JsonProperty("ADDITIONALKEYS")]
        public Dictionary<string, object> AdditionalKeys { get; set; }

        [JsonProperty("QRCODE")]
        public string QrCode { get; set; }

        [JsonProperty("KEYVALUE")]
        public string KeyValue { get; set; }

        [JsonProperty("TYPE")]
        public string Type { get; set; }

        [JsonProperty("PROCESSTYPE")]
        public string ProcessType { get; set; }

        [JsonProperty("TITLE")]
        public string Title { get; set; }

        [JsonProperty("DESCRIPTION")]
        public string Description { get; set; }

        [JsonProperty("STRIPHEXCOLOR")]
        public string StripHexColor { get; set; }

        /// <summary>
        /// ParentItemId, ParentItemType, HasChildren and ChildOpeningType use mixed-case JSON keys,
        /// unlike the upper-case keys elsewhere.
        /// </summary>
        [JsonProperty("ParentItemId")]
        public string ParentItemId { get; set; }

        [JsonProperty("ParentItemType")]
        public string ParentItemType { get; set; }

        /// <summary>
        /// Not created here, so it stays null until set; the LocalDatabaseItem setters need it
        /// non-null.
        /// </summary>
        [JsonProperty("CONTENT")]
        public ObservableDictionary<string, object> Content { get; set; }

        /// <summary>
        /// Starts as an empty dictionary.
        /// </summary>
        [JsonProperty("AUTOCOMPLETECONTENT")]
        public Dictionary<object, object> AutoCompleteContent { get; set; } = new Dictionary<object, object>();

        [JsonProperty("TIMESTAMP")]
        public DateTime TimeStamp { get; set; }

        [JsonProperty("ISREADONLY")]
        public bool IsReadOnly { get; set; }

        [JsonProperty("HasChildren")]
        public bool HasChildren { get; set; }

        [JsonProperty("ChildOpeningType")]
        public string ChildrenOpeningType { get; set; }

        /// <summary>
        /// No JsonProperty, so Newtonsoft uses the name IsSync; the local table copies it into its
        /// IsSync column on every write.
        /// </summary>
        public bool IsSync { get; set; }

        [JsonProperty("DESCRIPTIONINGRID")]
        public List<FieldDescriptionInGrid> DescriptionInGrid { get; set; }
    }
}
