// Stand-in for the Xamarin.CommunityToolkit.Markup package (not served by any registry): fluent
// setters of the real Forms properties, each returning the element it was called on.
using System;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Markup
{
    public static class ElementExtensions
    {
        public static T Row<T>(this T view, int row) where T : BindableObject
        {
            Grid.SetRow(view, row);
            return view;
        }

        public static T Row<T, TEnum>(this T view, TEnum row) where T : BindableObject where TEnum : Enum =>
            view.Row(Convert.ToInt32(row));

        public static T Column<T>(this T view, int column) where T : BindableObject
        {
            Grid.SetColumn(view, column);
            return view;
        }

        public static T Column<T, TEnum>(this T view, TEnum column) where T : BindableObject where TEnum : Enum =>
            view.Column(Convert.ToInt32(column));

        public static T RowSpan<T>(this T view, int span) where T : BindableObject
        {
            Grid.SetRowSpan(view, span);
            return view;
        }

        public static T ColumnSpan<T>(this T view, int span) where T : BindableObject
        {
            Grid.SetColumnSpan(view, span);
            return view;
        }

        public static T Margin<T>(this T view, Thickness margin) where T : View
        {
            view.Margin = margin;
            return view;
        }

        public static T Margins<T>(this T view, double left = 0, double top = 0, double right = 0, double bottom = 0) where T : View =>
            view.Margin(new Thickness(left, top, right, bottom));

        public static T Padding<T>(this T view, Thickness padding) where T : View
        {
            // Any View compiles here, and those that are not a Layout, Label or Button throw
            // ArgumentException at run time, unlike the package, where Padding is limited to
            // padding elements by its type constraint.
            switch (view)
            {
                case Layout layout:
                    layout.Padding = padding;
                    break;
                case Label label:
                    label.Padding = padding;
                    break;
                case Button button:
                    button.Padding = padding;
                    break;
                default:
                    throw new ArgumentException($"{view.GetType().Name} has no padding");
            }
            return view;
        }

        public static T Paddings<T>(this T view, double left = 0, double top = 0, double right = 0, double bottom = 0) where T : View =>
            view.Padding(new Thickness(left, top, right, bottom));

        public static T Width<T>(this T view, double width) where T : VisualElement
        {
            view.WidthRequest = width;
            return view;
        }

        public static T Height<T>(this T view, double height) where T : VisualElement
        {
            view.HeightRequest = height;
            return view;
        }

        public static T Start<T>(this T view) where T : View => view.Horizontal(LayoutOptions.Start);

        public static T End<T>(this T view) where T : View => view.Horizontal(LayoutOptions.End);

        public static T CenterHorizontal<T>(this T view) where T : View => view.Horizontal(LayoutOptions.Center);

        public static T FillHorizontal<T>(this T view) where T : View => view.Horizontal(LayoutOptions.Fill);

        public static T Top<T>(this T view) where T : View => view.Vertical(LayoutOptions.Start);

        public static T Bottom<T>(this T view) where T : View => view.Vertical(LayoutOptions.End);

        public static T CenterVertical<T>(this T view) where T : View => view.Vertical(LayoutOptions.Center);

        public static T Center<T>(this T view) where T : View => view.CenterHorizontal().CenterVertical();

        internal static T Horizontal<T>(this T view, LayoutOptions options) where T : View
        {
            view.HorizontalOptions = options;
            return view;
        }

        static T Vertical<T>(this T view, LayoutOptions options) where T : View
        {
            view.VerticalOptions = options;
            return view;
        }

        public static T TextCenterHorizontal<T>(this T label) where T : Label
        {
            label.HorizontalTextAlignment = TextAlignment.Center;
            return label;
        }

        public static T TextCenter<T>(this T label) where T : Label
        {
            label.VerticalTextAlignment = TextAlignment.Center;
            return label.TextCenterHorizontal();
        }

        public static T Bold<T>(this T label) where T : Label
        {
            label.FontAttributes |= FontAttributes.Bold;
            return label;
        }

        public static T Assign<T>(this T element, out T variable)
        {
            variable = element;
            return element;
        }

        public static T Invoke<T>(this T element, Action<T> action)
        {
            action(element);
            return element;
        }

        public static T Effects<T>(this T element, params Effect[] effects) where T : Element
        {
            foreach (var effect in effects)
            {
                element.Effects.Add(effect);
            }
            return element;
        }
    }
}
