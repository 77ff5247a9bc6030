/*
 * Turns a list of cellar rules and a list of items into (label, value) pairs for display. Each
 * rule either counts the items or aggregates one named field over them. The first item's value for
 * that field decides the path: whole numbers go to the long helper, decimal and double to the
 * decimal helper, strings return the first item's text, and any other type shows a toast. Both
 * helpers seed the fold with the first item's value and fold over the remaining items through the
 * shared generic aggregate. The methods are iterators, so nothing runs, and no toast appears,
 * until the caller enumerates the result.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Common.ZplPrinting.Helpers;
using Wms.Resources;
using Wms.Model;
using Plugin.Connectivity.Abstractions;
using Wms.ViewModel;

namespace Wms.Tools
{
    public static class CellarAggregator
    {
        /// <summary>
        /// Yields at most one pair per rule, in rule order. A null or empty item list yields
        /// nothing, so a rule for Number does not produce "0" on an empty list.
        /// </summary>
        public static IEnumerable<(string Key, string Value)> GetCellarText(
            List<CellarRule> cellarRuleList, List<IItem> processCollection)
        {
            if (null != processCollection)
            {
                if(!processCollection.Any())
                    yield break;

                foreach (CellarRule cellarRule in cellarRuleList)
                {
                    // The stored function code is turned into the enum by a cast, so each branch
                    // below is chosen from that enum value.
                    var aggregationFunction = (AggregationFuction) cellarRule.AggregationFuction;
                    if (aggregationFunction == AggregationFuction.Number)
                    {
                        // Number ignores the rule's field entirely; for three items the pair is
                        // (rule text, "3").
                        yield return (cellarRule.Text, Convert.ToString(processCollection.Count));
                    }
                    else
                    {
                        // Content keys are matched trimmed and upper-cased, so a field of " qty "
                        // looks up "QTY".
                        string fieldName = cellarRule.Field.Trim().ToUpper();

                        // Only the first item's value is read here; it is both the type probe and
                        // the seed passed to the helpers.
                        object fieldValue = processCollection.First()
                            .Content[fieldName];

                        Type typeOfObject = fieldValue.GetType();

                        // An int seed is widened to long, and later items are converted to long by
                        // the generic aggregate, so int and long fields share one path.
                        if (typeOfObject == typeof(int) || typeOfObject == typeof(long))
                        {
                            foreach ((string, string) tuple in getLongAggregationResult(aggregationFunction, processCollection, cellarRule, Convert.ToInt64(fieldValue)))
                            {
                                yield return tuple;
                            }
                        }
                        else if (typeOfObject == typeof(decimal) || typeOfObject == typeof(double))
                        {
                            // A double seed becomes decimal here, so the result is computed and
                            // formatted as decimal.
                            foreach ((string, string) tuple in getDecimalAggregationResult(aggregationFunction, processCollection, cellarRule, Convert.ToDecimal(fieldValue)))
                            {
                                yield return tuple;
                            }
                        }
                        else if (typeOfObject == typeof(string))
                        {
                            // For strings only the enum's default value and Minimum give a pair,
                            // and that pair is the first item's text rather than a real minimum;
                            // any other function yields nothing for the rule.
                            if (aggregationFunction == default(AggregationFuction) ||
                                aggregationFunction == AggregationFuction.Minimum)
                            {
                                yield return (cellarRule.Text,
                                    Convert.ToString(processCollection.First()
                                        .Content[fieldName]));
                            }
                        }
                        else
                        {
                            // The rule still produces no pair; the toast is the only signal that
                            // the field type was not handled.
                            UserDialogs.Instance.Toast(WmsResources.AggregationError);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Folds one field over the items, starting from the seed; the key is trimmed and
        /// upper-cased as for the seed; a null item or value is converted from default(T).
        /// </summary>
        private static T aggregate<T>(
            IEnumerable<IItem> processCollection,
            string fieldName,
            T result,
            Func<T, T, T> aggregationFunction)
        {
            // Convert.ChangeType brings each value to T, so an int 5 is folded as long 5 when T is
            // long.
            return processCollection
                .Select(process => process?.Content?[fieldName.Trim().ToUpper()] ?? default(T))
                .Select(fieldValue => (T)Convert.ChangeType(fieldValue, typeof(T)))
                .Aggregate(result, aggregationFunction);
        }
        
        private static IEnumerable<(string, string)> getLongAggregationResult(
            AggregationFuction aggregationFunction, List<IItem> processCollection, CellarRule cellarRule, long longResult)
        {
            // The first item is skipped because its value is already the seed; including it would
            // count it twice, e.g. values 4, 6, 2 would sum to 16 instead of 12.
            IEnumerable<IItem> processCollectionSkip1 = processCollection.Skip(1);
            // Only these four functions produce a pair; any other value falls through and yields
            // nothing.
            switch (aggregationFunction)
            {
                case AggregationFuction.Minimum:
                    longResult = aggregate(
                        processCollectionSkip1,
                        cellarRule.Field,
                        longResult,
                        Math.Min);

                    yield return (cellarRule.Text, Convert.ToString(longResult));

                    break;
                
                case AggregationFuction.Maximum:
                    longResult = aggregate(
                        processCollectionSkip1,
                        cellarRule.Field,
                        longResult,
                        Math.Max);

                    yield return (cellarRule.Text, Convert.ToString(longResult));

                    break;
                
                case AggregationFuction.Summ:
                    longResult = aggregate(
                        processCollectionSkip1,
                        cellarRule.Field,
                        longResult,
                        (innerSum, value) => innerSum + value);

                    yield return (cellarRule.Text, Convert.ToString(longResult));

                    break;
                
                case AggregationFuction.Average:
                    // The divisor is the full item count, including the first item that supplied
                    // the seed.
                    int itemsCount = processCollection.Count;

                    // This is integer division and truncates: values 4, 6, 3 sum to 13, and 13 / 3
                    // gives "4".
                    longResult = aggregate(
                        processCollectionSkip1,
                        cellarRule.Field,
                        longResult,
                        (innerSum, value) => innerSum + value) / itemsCount;

                    yield return (cellarRule.Text, Convert.ToString(longResult));
                    
                    break;
            }
        }
        
        /// <summary>
        /// Same flow as the long helper but in decimal, so fractions are kept.
        /// </summary>
        private static IEnumerable<(string, string)> getDecimalAggregationResult(
            AggregationFuction aggregationFunction, List<IItem> processCollection, CellarRule cellarRule, decimal decimalResult)
        {
            // Skips the first item because its value is already the seed in decimalResult.
            IEnumerable<IItem> processCollectionSkip1 = processCollection.Skip(1);
            switch (aggregationFunction)
            {
                case AggregationFuction.Minimum:
                    decimalResult = aggregate(
                        processCollectionSkip1,
                        cellarRule.Field,
                        decimalResult,
                        Math.Min);

                    yield return (cellarRule.Text, Convert.ToString(decimalResult));
                    break;
                
                case AggregationFuction.Maximum:
                    decimalResult = aggregate(
                        processCollectionSkip1,
                        cellarRule.Field,
                        decimalResult,
                        Math.Max);

                    yield return (cellarRule.Text, Convert.ToString(decimalResult));
                    
                    break;
                
                case AggregationFuction.Summ:
                    decimalResult = aggregate(
                        processCollectionSkip1,
                        cellarRule.Field,
                        decimalResult,
                        (innerSum, value) => innerSum + value);

                    yield return (cellarRule.Text, Convert.ToString(decimalResult));

                    break;
                
                case AggregationFuction.Average:
                    int itemsCount = processCollection.Count;

                    decimalResult = aggregate(
                        processCollectionSkip1,
                        cellarRule.Field,
                        decimalResult,
                        (innerSum, value) => innerSum + value);
                    
                    // Unlike the long path the average keeps its fraction: 13 / 3 gives about
                    // 4.333; Convert.ToString formats it with the current culture, so the decimal
                    // separator depends on the device language.
                    decimalResult /= itemsCount;

                    yield return (cellarRule.Text, Convert.ToString(decimalResult));
                    
                    break;
            }
        }
    }
}
