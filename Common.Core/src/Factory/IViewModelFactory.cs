namespace Common.Core.Factory
{
    /// <summary>
    /// Hands out one shared view model per key.
    /// </summary>
    public interface IViewModelFactory<TKey, TViewModel>
    {
        TViewModel GetViewModel(TKey key);

        /// <summary>
        /// Forgets every view model handed out so far.
        /// </summary>
        void Reset();
    }
}
