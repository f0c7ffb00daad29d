/*
 * Shape of one taocan JSON entry: its name, quantity and chosen tastes. kw has no initializer, so
 * it stays null when no list is set.
 */
using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// 套餐中的一项，taste.kw 为所选口味
    /// </summary>
    public class MealItem
    {
        public string name { get; set; }
        public decimal sl { get; set; }
        public MealTaste taste { get; set; }
    }

    public class MealTaste
    {
        public List<MealTasteItem> kw { get; set; }
    }

    public class MealTasteItem
    {
        public string app { get; set; }
    }
}
