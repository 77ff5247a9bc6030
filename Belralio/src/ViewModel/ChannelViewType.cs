/*
 * Enumerates four channel view kinds: followers, following, by type, search.
 */
namespace Belralio.ViewModel {

    public enum ChannelViewType {
        Followers,
        Following,
        ChannelType,
        SearchChannels
    }
}
