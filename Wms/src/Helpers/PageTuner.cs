/*
 * Builds the row template for process and item lists: each row is a four-column grid holding a
 * check image, a narrow colour strip, a description area and an action column, all bound by name
 * to the row's view model. The StackLayout alias points at the gesture-enabled layout, which is
 * what lets each tappable area bind tap and long-press commands. The description is either one
 * HTML view bound to the whole description or a grid of HTML views, one per column and row index,
 * whose text is pulled from the view model in a binding-context handler rather than through
 * bindings. The factory lambda runs each time a cell is created, so every cell gets its own views
 * and handler subscriptions.
 */
using Common.Core.Models;
using FFImageLoading.Forms;
using System;
using Wms.Controls;
using Wms.ViewModel;
using Xamarin.Forms;
using StackLayout = MR.Gestures.StackLayout;

namespace Wms.Helpers
{
    public class PageTuner
    {
        /// <summary>
        /// Read on every access; iOS rows get no outer vertical margin and a 9-unit left inset on
        /// the check area, other platforms get 5 top, 10 bottom and a 5-unit inset.
        /// </summary>
        private bool _iOS => Device.RuntimePlatform == Device.iOS;

        /// <summary>
        /// maxColumnIndex and maxRowIndex are inclusive, so 2 and 1 give a 3 by 2 field table; both
        /// are ignored for the Sequential format, and pageType only chooses whether taps open a
        /// process or an item.
        /// </summary>
        public DataTemplate TuneDataTemplate(PageListType pageType, DescriptionFormat descriptionFormat, int maxColumnIndex, int maxRowIndex)
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection {
                        new ColumnDefinition { Width = GridLength.Auto }, // First column for image for multiple mode
                        new ColumnDefinition { Width = 10 }, // Left spacing for text
                        new ColumnDefinition { Width = GridLength.Star }, // Second column for text
                        new ColumnDefinition { Width = GridLength.Auto } // Third column for button
                    },
                    Margin = new Thickness(0, _iOS ? 0 : 5, 0, _iOS ? 0 : 10),
                };
                // Resolved against whatever view model is the cell's binding context, so the row
                // colour follows that view model's BackgroundColor.
                grid.SetBinding(VisualElement.BackgroundColorProperty, nameof(ViewModelBase.BackgroundColor), BindingMode.Default);

                // Tapping the check area runs CheckPosition and a long press runs
                // CheckAllPositions on the row's view model.
                var firstChild = new StackLayout { Margin = new Thickness(_iOS ? 9 : 5, 0, 0, 0), VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand };                firstChild.SetBinding(StackLayout.TappingCommandProperty, nameof(ViewModel.ICheckable.CheckPosition), BindingMode.Default);                    
                firstChild.SetBinding(StackLayout.LongPressedCommandProperty, nameof(ViewModel.ICheckable.CheckAllPositions), BindingMode.Default);

                var image = new CachedImage { HeightRequest = 50, WidthRequest = 50, Aspect = Aspect.AspectFill, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Center };
                // The same CheckImage path feeds the source and both placeholders, so the check
                // icon still shows while loading or after a load failure.
                image.SetBinding(CachedImage.SourceProperty, nameof(ViewModel.ICheckable.CheckImage), BindingMode.Default);
                image.SetBinding(CachedImage.LoadingPlaceholderProperty, nameof(ViewModel.ICheckable.CheckImage), BindingMode.Default);
                image.SetBinding(CachedImage.ErrorPlaceholderProperty, nameof(ViewModel.ICheckable.CheckImage), BindingMode.Default);
                // Hidden unless ShowMultiChoiceButton is true; column 0 is Auto width, so its
                // width follows this image.
                image.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModel.ProcessViewModel.ShowMultiChoiceButton), BindingMode.Default);

                firstChild.Children.Add(image);

                // Sits in the fixed 10-unit column, so its StripHexColor background shows as a
                // narrow strip; a tap opens the process or item and a long press runs
                // LongPressedCommand.
                var secondChild = new StackLayout { };                secondChild.SetBinding(StackLayout.TappingCommandProperty, pageType == PageListType.Processes ? nameof(ViewModel.ProcessViewModel.OpenProcess) : nameof(ViewModel.ItemViewModel.OpenItem), BindingMode.Default);                secondChild.SetBinding(StackLayout.LongPressedCommandProperty, nameof(ViewModel.ICheckable.LongPressedCommand), BindingMode.Default);                secondChild.SetBinding(VisualElement.BackgroundColorProperty, nameof(ViewModel.ICheckable.StripHexColor), BindingMode.Default);

                // Fills the star column and repeats the strip's tap and long-press commands, so
                // tapping the text does the same as tapping the strip.
                var thirdChild = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };                thirdChild.SetBinding(StackLayout.TappingCommandProperty, pageType == PageListType.Processes ? nameof(ViewModel.ProcessViewModel.OpenProcess) : nameof(ViewModel.ItemViewModel.OpenItem), BindingMode.Default);                thirdChild.SetBinding(StackLayout.LongPressedCommandProperty, nameof(ViewModel.ICheckable.LongPressedCommand), BindingMode.Default);
                
                // Sequential format shows one description view; any other format builds a field table.
                if (descriptionFormat == DescriptionFormat.Sequential)
                {
                    // InputTransparent lets taps fall through to the surrounding layout's
                    // commands.
                    var label = new ExtendedHtmlView { TextColor = Color.Black, InputTransparent = true };
                    label.SetBinding(Common.Core.Controls.HtmlView.TextProperty, nameof(ViewModel.ICheckable.Description), BindingMode.Default);
                    thirdChild.Children.Add(label);
                }
                else
                {
                    // Zero spacing keeps the field cells packed, and InputTransparent passes taps
                    // to the enclosing layout as for the single view.
                    var tableGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0, InputTransparent = true }; 

                    // i walks columns and j rows; each column takes an equal star share, e.g. 3
                    // columns each take a third of the width.
                    for (int i = 0; i <= maxColumnIndex; i++)
                    {
                        tableGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        for (int j = 0; j <= maxRowIndex; j++)
                        {
                            // This runs inside the column loop, so (maxColumnIndex + 1) ×
                            // (maxRowIndex + 1) Auto rows are added: 3 columns by 2 rows adds 6
                            // row definitions, with views only in rows 0 and 1.
                            tableGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                            // ColumnIndex and RowIndex are stored on the view so the handler knows
                            // which field to show.
                            var htmlView = new ExtendedHtmlView
                            {
                                VerticalOptions = LayoutOptions.Start,
                                TextColor = Color.Black,
                                InputTransparent = true,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                ColumnIndex = i,
                                RowIndex = j
                            };

                            // Text is set by the handler instead of a binding, and the handler
                            // runs again whenever a new context is assigned to the cell.
                            htmlView.BindingContextChanged += HtmlView_BindingContextChanged;

                            tableGrid.Children.Add(htmlView, i, j);
                        }
                    }
                    thirdChild.Children.Add(tableGrid);
                }

                // The more-options button: a fixed grey icon centred vertically, shown only while
                // MoreButtonVisible is true; a tap runs MoreOptions.
                var fourthChild = new StackLayout { Padding = new Thickness(0, 0, 15, 0), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
                fourthChild.SetBinding(StackLayout.TappingCommandProperty, nameof(ViewModel.ProcessViewModel.MoreOptions), BindingMode.Default);

                var fourthChildImage = new CachedImage { HeightRequest = 32, Aspect = Aspect.AspectFit, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Center, Source = "more_grey.png", LoadingPlaceholder = "more_grey.png", ErrorPlaceholder = "more_grey.png" };
                fourthChildImage.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModel.ProcessViewModel.MoreButtonVisible), BindingMode.Default);

                fourthChild.Children.Add(fourthChildImage);

                // The sync indicator: top-aligned, its image taken from SyncImageChoice and its
                // visibility from SyncButtonVisible; its tap also runs MoreOptions.
                var fifthChild = new StackLayout { Padding = new Thickness(0, 0, 15, 0), VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Center };
                fifthChild.SetBinding(StackLayout.TappingCommandProperty, nameof(ViewModel.ProcessViewModel.MoreOptions), BindingMode.Default);

                var fifthChildImage = new CachedImage { HeightRequest = 32, Aspect = Aspect.AspectFit, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Center };
                fifthChildImage.SetBinding(VisualElement.IsVisibleProperty, nameof(ViewModel.ProcessViewModel.SyncButtonVisible), BindingMode.Default);
                fifthChildImage.SetBinding(CachedImage.SourceProperty, nameof(ViewModel.ProcessViewModel.SyncImageChoice), BindingMode.Default);
                fifthChildImage.SetBinding(CachedImage.LoadingPlaceholderProperty, nameof(ViewModel.ProcessViewModel.SyncImageChoice), BindingMode.Default);
                fifthChildImage.SetBinding(CachedImage.ErrorPlaceholderProperty, nameof(ViewModel.ProcessViewModel.SyncImageChoice), BindingMode.Default);
                
                fifthChild.Children.Add(fifthChildImage);

                grid.Children.Add(firstChild, 0, 0);
                grid.Children.Add(secondChild, 1, 0);
                grid.Children.Add(thirdChild, 2, 0);
                // The more and sync stacks share column 3 and overlap; the sync one is added later
                // and so is drawn above, with the visibility bindings and vertical alignments
                // deciding what is seen.
                grid.Children.Add(fourthChild, 3, 0);
                grid.Children.Add(fifthChild, 3, 0);

                // The grid is wrapped in a gesture-enabled stack before becoming the cell's view.
                ViewCell cell = new ViewCell();
                cell.View = new StackLayout { Children = { grid } };
                return cell;
            });
        }

        /// <summary>
        /// Fills a field-table view from its new context: a ProcessViewModel or ItemViewModel
        /// supplies the text through GetFieldByRowAndColumn, called with the column index first and
        /// the row index second; any other context, null included, leaves the text as it was.
        /// </summary>
        private void HtmlView_BindingContextChanged(object sender, EventArgs e)
        {
            if (sender is ExtendedHtmlView htmlview)
            {
                if (htmlview.BindingContext is ProcessViewModel vm)
                {
                    var text = vm.GetFieldByRowAndColumn(htmlview.ColumnIndex, htmlview.RowIndex);
                    htmlview.Text = text;
                }
                if (htmlview.BindingContext is ItemViewModel vm2)
                {
                    var text = vm2.GetFieldByRowAndColumn(htmlview.ColumnIndex, htmlview.RowIndex);
                    htmlview.Text = text;
                }
            }
        }
    }
}
