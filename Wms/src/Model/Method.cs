/*
 * Describes an action offered for a process or item type: name, code, sort order, availability in
 * multi-choice and multi-editing, the fields listed for multi-editing, and a BLOCK flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Wms.Model
{
    public class Method
    {
        public string Name { get; set; }

        public string Code { get; set; }

        public string SortOrder { get; set; }

        public bool AvailableInMultiChoice { get; set; }

        public bool AvailableInMultiEditing { get; set; }

		[JsonProperty("FIELDSLISTFORMULTIEDITING")]
        public List<string> FieldsListForMultiEditing { get; set; }

		[JsonProperty("BLOCK")]
		public bool BlockScreen { get; set; }
    }
}
