/*
 * Lets the user pick hashtags for a hub list and then saves that list. The page keeps
 * `_selectedHashTags` for display, and it must stay in step with `ViewModel.Tags`, which is what
 * gets saved. Suggestions chosen in the editor are added to both collections, and tapping a tag's
 * image removes it from both. Done merges channels and tags, then either creates or updates the
 * list. On success it closes the modal and broadcasts "ListEdited".
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Model;
using Common.Core.Tools;
using Common.Core.Tools.RequestHandling;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.ViewModel;
using Belralio.ViewModel.ContextHelp;
using Xamarin.Forms;

namespace Belralio.View
{
  public partial class HubListHashTagsEditPage
  {
    private readonly bool _newList;
    /// <summary>
    /// Bound to `HashTagList`; every add or remove here is mirrored in `ViewModel.Tags`.
    /// </summary>
    private readonly ObservableCollectionFast<HashTag> _selectedHashTags = new ObservableCollectionFast<HashTag>();

    public HubListHashTagsEditPage(HubListViewModel viewModel, bool newList)
      : base(viewModel)
    {
      InitializeComponent();

      _newList = newList;

      if (viewModel.Tags != null)
        _selectedHashTags.AddRangeTop(viewModel.Tags.Select(tag => new HashTag {Value = tag.Hashtag}).ToList(), true);

      HashTagEditor.ViewModel = new HashtagHelpViewModel
      {
        CheckPoundSignStart = false
      };
      HashTagList.ItemsSource = _selectedHashTags;

      HashTagEditor.SuggestionSelected += (sender, selectedItem) =>
      {
        var tag = selectedItem as HashTag;
        // A null suggestion or a value already selected (matched with `CompareEx`) adds nothing;
        // the editor context is still cleared.
        if (tag == null || _selectedHashTags.Any(hashTag => hashTag.Value.CompareEx(tag.Value)))
        {
          HashTagEditor.ViewModel.ClearContext();
          return;
        }

        // `Tags` may be null when the list had no tags yet, so it is created on first use.
        ViewModel.Tags = ViewModel.Tags ?? new ObservableCollection<ListTag>();

        _selectedHashTags.Add(tag);
        ViewModel.Tags.Add(new ListTag {Hashtag = tag.Value});

        HashTagEditor.Editor.Text = String.Empty;
        HashTagEditor.ViewModel.ClearContext();
      };

      HashTagEditor.Placeholder = BelralioResources.SearchHashtag;

      var doneButton = new ToolbarItem
      {
        Text = BelralioResources.Done
      };
      doneButton.Clicked += (sender, args) => done();
      ToolbarItems.Add(doneButton);
    }

    private async void done()
    {
      // Channels and tags are merged, with null treated as empty; a list with neither is refused
      // with a toast and nothing is sent.
      var tags = (ViewModel.Channels ?? new ObservableCollection<ListTag>()).Concat(ViewModel.Tags ?? new ObservableCollection<ListTag>()).ToList();
      if (!tags.Any())
      {
        UserDialogs.Instance.Toast(BelralioResources.NeedToSetMembersOrTags);
        return;
      }

      if (_newList)
      {
        var listResult = await ListRepository.AddList(ViewModel.Name, ViewModel.Info, Settings.CurrentChannelCode, tags.ToList()); 
        // On a request error the method returns early, so the page stays open for another try.
        if (RequestHandler.HandleRequestResult(new RequestHandlingParameters
        {
          RequestResult = listResult,
          DefaultErrorMessage = BelralioResources.CouldNotCreateList
        }).HasError)
          return;
      }
      else
      {
        var result = await ListRepository.UpdateList(ViewModel.Id, ViewModel.Name, ViewModel.Info, tags.ToList());
        if (RequestHandler.HandleRequestResult(new RequestHandlingParameters
        {
          RequestResult = result,
          DefaultErrorMessage = BelralioResources.Error
        }).HasError)
          return;
      }

      await Navigation.PopModalAsync();

      // Sent only after the modal has closed and the save succeeded.
      MessagingCenter.Send(ApplicationBase.Current, "ListEdited");
    }

    private void removeHashTag(object sender, EventArgs arguments)
    {
      var image = sender as Image;
      var hashTag = (image?.BindingContext as HashTag)?.Value;
      var oldTags = _selectedHashTags.ToList();
      // Every entry whose value matches is removed, and then both collections are rebuilt from the
      // filtered copies.
      oldTags.RemoveAll(tag => tag.Value.CompareEx(hashTag));
      _selectedHashTags.Reset(oldTags);
      var oldListTags = ViewModel.Tags.ToList();
      oldListTags.RemoveAll(tag => tag.Hashtag.CompareEx(hashTag));
      ViewModel.Tags = new ObservableCollection<ListTag>(oldListTags);
    }
  }
}
