// Stand-in for the Xamarin.CommunityToolkit.Markup package (not served by any registry): bindings
// on the real Forms properties, the default property of a type, and converters from delegates.
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Markup
{
    public static class DefaultBindableProperties
    {
        /// <summary>
        /// Only Button, Label, Entry and ItemsView, and types derived from them, have a default
        /// property in this stub. A Bind without a target property on, say, a Switch or an Image
        /// therefore throws ArgumentException here, unlike the package, which registers defaults
        /// for those and many more Forms types.
        /// </summary>
        static readonly Dictionary<Type, BindableProperty> _properties = new Dictionary<Type, BindableProperty>
        {
            [typeof(Button)] = Button.CommandProperty,
            [typeof(Label)] = Label.TextProperty,
            [typeof(Entry)] = Entry.TextProperty,
            [typeof(ItemsView)] = ItemsView.ItemsSourceProperty
        };

        /// <summary>
        /// Makes each property the one a binding without a target property sets on its declaring
        /// type and the types derived from it.
        /// </summary>
        public static void Register(params BindableProperty[] properties)
        {
            foreach (var property in properties)
            {
                _properties[property.DeclaringType] = property;
            }
        }

        internal static BindableProperty GetFor(BindableObject bindable)
        {
            for (var type = bindable.GetType(); type != null; type = type.BaseType)
            {
                if (_properties.TryGetValue(type, out var property))
                {
                    return property;
                }
            }
            throw new ArgumentException($"No default bindable property is registered for {bindable.GetType()}");
        }
    }

    public static class BindableObjectExtensions
    {
        const string BindingContextPath = Binding.SelfPath;

        public static TBindable Bind<TBindable>(this TBindable bindable, string path = BindingContextPath, BindingMode mode = BindingMode.Default)
            where TBindable : BindableObject =>
            bindable.Bind(DefaultBindableProperties.GetFor(bindable), path, mode);

        public static TBindable Bind<TBindable, TSource, TDest>(this TBindable bindable,
                                                                string path,
                                                                BindingMode mode = BindingMode.Default,
                                                                Func<TSource, TDest> convert = null,
                                                                Func<TDest, TSource> convertBack = null)
            where TBindable : BindableObject =>
            bindable.Bind(DefaultBindableProperties.GetFor(bindable), path, mode, convert, convertBack);

        public static TBindable Bind<TBindable>(this TBindable bindable,
                                                BindableProperty targetProperty,
                                                string path = BindingContextPath,
                                                BindingMode mode = BindingMode.Default,
                                                IValueConverter converter = null)
            where TBindable : BindableObject
        {
            bindable.SetBinding(targetProperty, new Binding(path, mode, converter));
            return bindable;
        }

        public static TBindable Bind<TBindable, TSource, TDest>(this TBindable bindable,
                                                                BindableProperty targetProperty,
                                                                string path = BindingContextPath,
                                                                BindingMode mode = BindingMode.Default,
                                                                Func<TSource, TDest> convert = null,
                                                                Func<TDest, TSource> convertBack = null)
            where TBindable : BindableObject =>
            bindable.Bind(targetProperty, path, mode, new FuncConverter<TSource, TDest>(convert, convertBack));

        /// <summary>
        /// The source value, whatever its type, converted for the target.
        /// </summary>
        public static TBindable Bind<TBindable, TDest>(this TBindable bindable, BindableProperty targetProperty, string path, Func<object, TDest> convert)
            where TBindable : BindableObject =>
            bindable.Bind<TBindable, object, TDest>(targetProperty, path, convert: convert);

        /// <summary>
        /// The source text turned into the target's value, e.g. a web view source from a URL.
        /// </summary>
        public static TBindable Bind<TBindable, TDest>(this TBindable bindable, BindableProperty targetProperty, string path, Func<string, TDest> source)
            where TBindable : BindableObject =>
            bindable.Bind<TBindable, string, TDest>(targetProperty, path, convert: source);
    }

    public sealed class FuncConverter<TSource, TDest> : IValueConverter
    {
        readonly Func<TSource, TDest> _convert;
        readonly Func<TDest, TSource> _convertBack;

        public FuncConverter(Func<TSource, TDest> convert, Func<TDest, TSource> convertBack)
        {
            _convert = convert;
            _convertBack = convertBack;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            _convert == null ? value : _convert(value is TSource source ? source : default);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            _convertBack == null ? value : _convertBack(value is TDest dest ? dest : default);
    }
}
