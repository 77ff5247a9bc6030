using System.Collections.Generic;
using System.Linq;
using Common.Core.Helpers;
using Common.Core.ViewModel;
using Newtonsoft.Json.Linq;
using Wms.Model;
using Wms.Repository;
using Wms.Resources;
using Xamarin.Forms;

namespace Wms.ViewModel
{
    /// <inheritdoc />
   public class FilterViewModel : BaseViewModel
    {
        public Process Process { get; set; }
        public Item Item { get; set; }

        private Dictionary<string, FilterField> _filterFields = new Dictionary<string, FilterField>();

        /// <summary>
		/// Reloadable list items property
		/// </summary>
		public Dictionary<string, FilterField> FilterFields
        {
            get
            {
                return _filterFields;
            }
            set
            {
                SetPropertyChanged(ref _filterFields, value);
            }
        }

        private Dictionary<string, FilterParams> _additionalFilter = new Dictionary<string, FilterParams>();

        public Dictionary<string, FilterParams> AdditionalFilter
        {
            get
            {
                return _additionalFilter;
            }
            set
            {
                SetPropertyChanged(ref _additionalFilter, value);
            }
        }

        public FilterViewModel()
        {
        }

        /// <inheritdoc />
        public FilterViewModel(IEnumerable<FilterField> filterFields, Dictionary<string, FilterParams> additionalFilter, Process process, Item item = null)
        {
            // A null field list leaves the empty dictionary in place.
            if (filterFields != null)
            {
                // В именах в фильтре могут быть кастомные символы. Они могут быть скрыты от пользователя в процессе создания фильтров,
                // но можно удалять созданные или менять порядок, поэтому нельзя заранее их убирать.
                // Вместо этого нужно при сборке формы учесть наличие этих символов и убрать в имени поля. 
                FilterFields = filterFields.ToDictionary(f => string.IsNullOrEmpty(f.FieldAlias) ? f.FieldCode : f.FieldAlias, f => f);
            }
            // Stored as given, so a null here replaces the default empty dictionary.
            AdditionalFilter = additionalFilter;
            Process = process;
            Item = item;
        }
    }
}
