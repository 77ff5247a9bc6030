using System.Collections.Generic;
using Belralio.Model;
using Belralio.ViewModel;
using Common.Core.Factory;

namespace Belralio.Factory {

        /// <summary>
        /// HubViewModel factory interface.
        /// </summary>
        public interface IHubViewModelFactory : IEnumerable<HubViewModel>, IViewModelFactory<string,HubViewModel> {

            /// <summary>
            /// Gets the view model.
            /// </summary>
            /// <returns>The view model.</returns>
            /// <param name="hub">Hub.</param>
            HubViewModel GetViewModel(IHub hub);

            /// <summary>
            /// Gets the previously rehubbed ids.
            /// </summary>
            /// <value>The rehubed ids.</value>
            HashSet<string> RehubedIds {
                // Read-only reference; callers add or remove ids in the returned set itself.
                // HashSet gives one entry per id, so repeated rehubs of the same post leave no
                // duplicates.
                get;
            }

        }

}
