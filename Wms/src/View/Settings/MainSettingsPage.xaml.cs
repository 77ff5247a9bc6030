/*
 * Builds a settings page with two pickers, one for the app language and one for photo size, and
 * fills both while the page is constructed. Each picker is filled first, then set to the stored
 * value, and only then given a change handler that writes the new choice back. Language changes go
 * through SettingsViewModel, while photo size is written straight to
 * Wms.Helpers.Settings.PhotoSize.
 */
using System;
using Acr.UserDialogs;
using Plugin.Media.Abstractions;
using Wms.Helpers;
using Wms.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Wms.View.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainSettingsPage : MainSettingsPageXaml
    {
        public MainSettingsPage()
        {
            // Must run first, because it creates LanguagePicker and PhotoSizePicker, which every
            // later step touches.
            InitializeComponent();

            // Options must be loaded before the lookup below, because IndexOf searches
            // LanguageOptions; if the culture name is not in the list, the picker gets -1 and
            // shows no selection.
            loadLanguageOptions();
            // The saved culture (default "ru-RU") is a key of LanguageDictionary; the indexer throws
            // for any other value.
            var culture = ViewModel.LanguageDictionary[Common.Core.Helpers.Settings.Culture];
            LanguagePicker.SelectedIndex = ViewModel.LanguageOptions.IndexOf(culture);

            // The handler is attached after the stored selection is set, so setting that starting
            // index does not call SelectNewLanguage or show the toast.
            LanguagePicker.SelectedIndexChanged += (sender, arguments) =>
                                                   {
                                                       ViewModel.SelectNewLanguage(LanguagePicker.SelectedIndex);
                                                       // Shown after SelectNewLanguage returns, on every
                                                       // change event the picker raises.
                                                       UserDialogs.Instance.Toast(Wms.Resources.WmsResources.NeedReloadApp);
                                                   };

            loadPhotoSizeOptions();
        }

        /// <summary>
        /// The picker's items are added in the same order as LanguageOptions, so a picker index is
        /// also a LanguageOptions index for SelectNewLanguage.
        /// </summary>
        private void loadLanguageOptions()
        {
            ViewModel.LoadLanguageOptions();
            foreach (var language in ViewModel.LanguageOptions)
            {
                LanguagePicker.Items.Add(language);
            }
        }

        /// <summary>
        /// The order items are added in fixes the index mapping, 0 Full, 1 Large, 2 Medium, 3
        /// Small, which both switches below must match.
        /// </summary>
        private void loadPhotoSizeOptions()
        {
            PhotoSizePicker.Items.Add(Wms.Resources.WmsResources.OriginalSize);
            PhotoSizePicker.Items.Add(Wms.Resources.WmsResources.Big);
            PhotoSizePicker.Items.Add(Wms.Resources.WmsResources.Medium);
            PhotoSizePicker.Items.Add(Wms.Resources.WmsResources.Small);

            // A stored PhotoSize outside these four cases matches nothing, so the picker stays at
            // -1 with no selection.
            switch (Wms.Helpers.Settings.PhotoSize)
            {
                case PhotoSize.Full:
                    {
                        PhotoSizePicker.SelectedIndex = 0;
                        break;
                    }
                case PhotoSize.Large:
                    {
                        PhotoSizePicker.SelectedIndex = 1;
                        break;
                    }
                case PhotoSize.Medium:
                    {
                        PhotoSizePicker.SelectedIndex = 2;
                        break;
                    }
                case PhotoSize.Small:
                    {
                        PhotoSizePicker.SelectedIndex = 3;
                        break;
                    }
            }

            // As with the language picker, subscribing after the stored index is set keeps that
            // first assignment from writing the setting back.
            PhotoSizePicker.SelectedIndexChanged += (sender, arguments) =>
                                                    {
                                                        switch (PhotoSizePicker.SelectedIndex)
                                                        {
                                                            case 0:
                                                                {
                                                                    Wms.Helpers.Settings.PhotoSize = PhotoSize.Full;
                                                                    break;
                                                                }
                                                            case 1:
                                                                {
                                                                    Wms.Helpers.Settings.PhotoSize = PhotoSize.Large;
                                                                    break;
                                                                }
                                                            case 2:
                                                                {
                                                                    Wms.Helpers.Settings.PhotoSize = PhotoSize.Medium;
                                                                    break;
                                                                }
                                                            case 3:
                                                                {
                                                                    Wms.Helpers.Settings.PhotoSize = PhotoSize.Small;
                                                                    break;
                                                                }
                                                            // Any index outside 0 to 3, such as -1 when nothing
                                                            // is selected, leaves the stored PhotoSize
                                                            // unchanged.
                                                            default:
                                                                return;
                                                        }
                                                    };
        }
    }

    /// <summary>
    /// Fixes the generic BaseContentPage to SettingsViewModel, so the partial page class derives
    /// from a non-generic type.
    /// </summary>
    public class MainSettingsPageXaml : Common.Core.ViewModel.BaseContentPage<SettingsViewModel>
    {
    }
}
