using System;
using System.Collections.Generic;

namespace Common.Core.Factory
{
    /// <summary>
    /// Caches view models by key. A missing view model is created with its constructor that takes
    /// the key, or with its parameterless constructor when it has none.
    /// </summary>
    public abstract class ViewModelFactoryBase<TKey, TViewModel> : IViewModelFactory<TKey, TViewModel>
    {
        protected Dictionary<TKey, TViewModel> Cache { get; } = new Dictionary<TKey, TViewModel>();

        public virtual TViewModel GetViewModel(TKey key)
        {
            return GetViewModel(key, () => create(key));
        }

        /// <summary>
        /// The cached view model for the key, or the one made by create, which is then cached.
        /// </summary>
        public TViewModel GetViewModel(TKey key, Func<TViewModel> create)
        {
            if (Cache.TryGetValue(key, out var viewModel))
            {
                return viewModel;
            }
            viewModel = create();
            Cache[key] = viewModel;
            return viewModel;
        }

        public void Reset()
        {
            Cache.Clear();
        }

        private static TViewModel create(TKey key)
        {
            var keyConstructor = typeof(TViewModel).GetConstructor(new[] { typeof(TKey) });
            if (keyConstructor != null)
            {
                return (TViewModel)keyConstructor.Invoke(new object[] { key });
            }
            return Activator.CreateInstance<TViewModel>();
        }
    }
}
