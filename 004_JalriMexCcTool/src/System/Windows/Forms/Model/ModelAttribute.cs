/*
 * Supplies a column-settings attribute for model properties and a BindingList that a bound grid
 * can sort by column.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace System.Windows.Forms.Model
{
    /// <summary>
    /// 表格列设置：标有此特性的属性按它显示
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ModelAttribute : Attribute
    {
        public string Name { get; set; }

        /// <summary>
        /// Unset options default to visible, 100 pixels wide and middle-left aligned.
        /// </summary>
        public bool Visible { get; set; } = true;

        public int Width { get; set; } = 100;

        public bool Frozen { get; set; }

        public bool ReadOnly { get; set; }

        public bool IsPKey { get; set; }

        public DataGridViewContentAlignment Alignment { get; set; } = DataGridViewContentAlignment.MiddleLeft;
    }

    /// <summary>
    /// 可按列排序的绑定列表
    /// </summary>
    public class SortBindingList<T> : BindingList<T>
    {
        private bool sorted;
        private PropertyDescriptor sortProperty;
        private ListSortDirection sortDirection;

        /// <summary>
        /// Copies the given items into a new List&lt;T&gt;, so sorting never reorders the caller's
        /// list; ApplySortCore relies on Items being that List&lt;T&gt;.
        /// </summary>
        public SortBindingList(IList<T> list) : base(new List<T>(list))
        {
        }

        protected override bool SupportsSortingCore => true;

        protected override bool IsSortedCore => sorted;

        protected override PropertyDescriptor SortPropertyCore => sortProperty;

        protected override ListSortDirection SortDirectionCore => sortDirection;

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            var items = (List<T>)Items;
            var comparer = Comparer<object>.Default;
            // Values are compared through Comparer<object>.Default, so they must be IComparable,
            // and a null sorts first when ascending. Descending negates each result, so 3,1,2
            // becomes 3,2,1.
            items.Sort((a, b) => (direction == ListSortDirection.Ascending ? 1 : -1) * comparer.Compare(prop.GetValue(a), prop.GetValue(b)));
            sorted = true;
            sortProperty = prop;
            sortDirection = direction;
            // A Reset notice makes bound controls reread every row.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
            // Only the flag is cleared; the items keep their sorted order.
            sorted = false;
        }
    }
}
