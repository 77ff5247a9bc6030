/*
 * Turns a process type's position types into a map from type id to tab icon path, using a bundled
 * default name when a type has no image or its icon cannot be fetched. Icons are downloaded into
 * the temp folder, resized to 30 by 30 and recorded both in a static map used to delete superseded
 * files and in Settings.DownloadedIconPaths, which ClearAll walks before emptying it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core.Helpers;
using Xamarin.Forms;

namespace Wms.Helpers
{
    public static class PositionIconHelper
	{
		/// <summary>
		/// The key is processType followed by the type id; the value is the TabImage plus .png of
		/// the last successful download.
		/// </summary>
		static Dictionary<string, string> DownloadedIcons = new Dictionary<string, string>();

        public static async Task<Dictionary<string, string>> GetIconPaths(string processType)
        {
			Dictionary<string, string> tabImages = new Dictionary<string, string>();
            var response = await DocumentRepository.GetProcessPositionsTypes(processType);

            foreach (var type in response.PositionTypes)
            {
                if (string.IsNullOrEmpty(type.TabImage))
                {
                    // Add throws if an earlier type in the response already used this id.
                    tabImages.Add(type.Id, "tabsample.png");
                }
                else
                {
                    var url = type.TabImage.GetContentFileUrl();
                    var folderpath = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();

                    var filePath = $"{folderpath}/{processType}{type.Id}{type.TabImage}.png";

                    // Example: type IN, id 3 and image b give IN3b.png; if that file is absent but
                    // a previous download was recorded as b's predecessor a.png, IN3a.png is
                    // deleted and dropped from the path list.
                    if (!await FileHelper.IsExist(filePath) && DownloadedIcons.ContainsKey($"{processType}{type.Id}"))
                    {
						var oldFilePath = $"{folderpath}/{processType}{type.Id}{DownloadedIcons[$"{processType}{type.Id}"]}";

						if (await FileHelper.IsExist(oldFilePath)) {
							DependencyService.Get<IFileDeleter>().DeleteFile(oldFilePath);
                            if (Settings.DownloadedIconPaths.Contains(oldFilePath))
                            {
                                Settings.DownloadedIconPaths.Remove(oldFilePath);
                            }
						}
 					}

                    filePath = await FileDownloader.DownloadFile(folderpath,
                        $"{processType}{type.Id}{type.TabImage}.png",
                        url, false);
                    // A blank path or a failed resize falls back to the default, and the resize
                    // runs only on a non-blank path.
                    if (string.IsNullOrWhiteSpace(filePath) || !DependencyService.Get<IImageResizer>().ResizeImage(filePath, 30, 30))
                    {
                        tabImages[type.Id] = "tabsample.png";
                    }
					else
					{
						DownloadedIcons[$"{processType}{type.Id}"] = $"{type.TabImage}.png";
						// Appended on every successful call, so the list can repeat a path;
						// ClearAll's existence check skips copies already deleted.
						Settings.DownloadedIconPaths.Add(filePath);
                        tabImages[type.Id] = filePath;
                    }
                }
            }

			return tabImages;

        }

        public static async Task ClearAll()
        {
            foreach (var path in Settings.DownloadedIconPaths)
            {
                if (path != null && await FileHelper.IsExist(path) )
                {
                    DependencyService.Get<IFileDeleter>().DeleteFile(path);
                }
            }

			Settings.DownloadedIconPaths.Clear();
        }
    }
}
