/*
 * Supplies autocomplete suggestions for one field of either an Item or a Process.
 * GetSuggestionsInner picks the target, checking Item first, and refreshes it. It then asks
 * ContextHelpRepository for values by FieldCode and typed text, using the filter call on filter
 * pages and the item or process call elsewhere. GetValue turns a chosen suggestion into its Code.
 * Callers must set FieldCode, one of Item or Process, and the matching Content dictionary; off
 * filter pages they must also set the matching Get delegate, because it is invoked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Core.Controls;
using Common.Core.Tools;
using Common.Core.ViewModel;
using Wms.Model;
using Wms.Repository;
using Wms.Resources;
using Wms.View;
using Wms.View.Settings;
using Xamarin.Forms;

namespace Wms.ViewModel
{
    /// <inheritdoc />
    public class ContextHelpViewModel : ContextHelpViewModelBase
    {
        public Process Process { get; set; }

        public Item Item { get; set; }

        public Func<Item> GetItem { get; set; }

        public Func<Process> GetProcess { get; set; }

        public bool IsFilterPage { get; set; }

        public Dictionary<string, object> ContentProcess { get; set; }

        public Dictionary<string, object> ContentItem { get; set; }

        public string FieldCode { get; set; }

        public override string GetValue(object item)
        {
            // Any item that is not an AutoCompleteValue, including null, maps to an empty string.
            var autoCompleteValue = item as AutoCompleteValue;
            if (autoCompleteValue == null)
            {
                return string.Empty;
            }

            return autoCompleteValue.Code;
        }

        public override bool SearchCondition(string messageText)
        {
            // Every text, including an empty one, qualifies for a suggestion request.
            return true;
        }

        public override async Task<List<object>> GetSuggestionsInner(string messageText)
        {
            using (new Busy(this))
            {
                if (messageText == null)
                {
                    messageText = string.Empty;
                }
                // With neither target set there is nothing to query, so no suggestions are
                // returned.
                if (Process == null && Item == null)
                {
                    return new List<object>();
                }

                AutoCompleteRequestResult requestResult = null;

                if (Item != null)
                {
                    // The current ContentItem values are copied into the item's Content first. On
                    // non-filter pages the item is then replaced by the result of GetItem(), and a
                    // null result ends the search with an empty list.
                    Item.Content = new ObservableDictionary<string, object>(ContentItem);
                    if (!IsFilterPage)
                    {
                        Item = GetItem();
                    }

                    if (Item == null)
                    {
                        return new List<object>();
                    }
                    
                    if (IsFilterPage)
                    {
                        // Filter pages query by field and text with the item's process type and
                        // type, without sending the item itself.
                        requestResult = await ContextHelpRepository.CallFilterMethod(FieldCode, messageText, Item.ProcessType, Item.Type);
                    }
                    else
                    {
                        requestResult = await ContextHelpRepository.CallItemMethod(Item, FieldCode, messageText);
                    }
                }
                else if (Process != null)
                {
                    Process.Content = new ObservableDictionary<string, object>(ContentProcess);
                    if (!IsFilterPage)
                    {
                        Process = GetProcess();
                    }

                    if (Process == null)
                    {
                        return new List<object>();
                    }

                    if (IsFilterPage)
                    {
                        // In the process branch there is no item type, so null is passed.
                        requestResult = await ContextHelpRepository.CallFilterMethod(FieldCode, messageText, Process.Type, null);
                    }
                    else
                    {
                        requestResult = await ContextHelpRepository.CallProcessMethod(Process, FieldCode, messageText);
                    }
                }

                // A null result or null Values gives an empty list; otherwise the values are
                // returned as plain objects.
                return requestResult?.Values == null ? new List<object>() : requestResult.Values.Cast<object>().ToList();
            }
        }
    }
}
