/*
 * Gives list views a single cell type whose content is chosen per item: each cell created by
 * Template waits for its binding context, asks Selector for a template for that item, and takes
 * over that template's view and context actions.
 */
using System;
using Common.Core.Controls;
using Xamarin.Forms;

namespace Belralio
{
    public class DataTemplateSelector
    {
        public Func<object, DataTemplate> Selector { get; set; }

        public DataTemplate Template => new DataTemplate(getHookedCell);

        Cell getHookedCell()
        {
            var cell = new NonSelectableViewCell();

            cell.BindingContextChanged += OnBindingContextChanged;

            return cell;
        }

        internal void OnBindingContextChanged(object sender, EventArgs e)
        {
            var cell = (ViewCell)sender;

            // Selector must be set and must return a template whose content is a ViewCell;
            // otherwise the cast or the call throws.
            var viewCell = (ViewCell)Selector(cell.BindingContext).CreateContent();

            cell.View = viewCell.View;

            foreach (var menuItem in viewCell.ContextActions)
            {
                cell.ContextActions.Add(menuItem);
            }
        }
    }
}
