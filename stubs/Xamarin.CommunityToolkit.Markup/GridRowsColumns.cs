// Stand-in for the Xamarin.CommunityToolkit.Markup package (not served by any registry): grid
// rows and columns defined by lengths, or by enum members in their order.
using System;
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Markup
{
    public static class GridRowsColumns
    {
        public static GridLength Auto => GridLength.Auto;

        public static GridLength Star => GridLength.Star;

        public static class Rows
        {
            public static RowDefinitionCollection Define(params GridLength[] heights)
            {
                var rows = new RowDefinitionCollection();
                foreach (var height in heights)
                {
                    rows.Add(new RowDefinition { Height = height });
                }
                return rows;
            }

            public static RowDefinitionCollection Define<TEnum>(params (TEnum row, GridLength height)[] rows) where TEnum : Enum =>
                Define(InEnumOrder(rows));
        }

        public static class Columns
        {
            public static ColumnDefinitionCollection Define(params GridLength[] widths)
            {
                var columns = new ColumnDefinitionCollection();
                foreach (var width in widths)
                {
                    columns.Add(new ColumnDefinition { Width = width });
                }
                return columns;
            }

            public static ColumnDefinitionCollection Define<TEnum>(params (TEnum column, GridLength width)[] columns) where TEnum : Enum =>
                Define(InEnumOrder(columns));
        }

        /// <summary>
        /// Each enum member must be given once, in the order of its value starting at 0.
        /// </summary>
        static GridLength[] InEnumOrder<TEnum>((TEnum index, GridLength length)[] items) where TEnum : Enum
        {
            for (var i = 0; i < items.Length; i++)
            {
                if (Convert.ToInt32(items[i].index) != i)
                {
                    throw new ArgumentException($"{items[i].index} must have the value {i}");
                }
            }
            return items.Select(x => x.length).ToArray();
        }
    }
}
