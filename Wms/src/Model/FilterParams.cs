namespace Wms.Model
{
    /// <summary>
    /// Параметры фильтра
    /// <p>ComparisonType - тип сравнения фильтра.
    /// <p>FirstValue - Первое значение фильтра.
    /// <p>SecondValue - Второе значение фильтра.
    /// </summary>
    public class FilterParams
    {
        /// <summary>
        /// Тип сравнения фильтра
        /// </summary>
        public int ComparisonType { get; set; }

        /// <summary>
        /// Первое значение фильтра
        /// </summary>
        public object FirstValue { get; set; }

        /// <summary>
        /// Второе значение фильтра
        /// </summary>
        public object SecondValue { get; set; }
    }
}
