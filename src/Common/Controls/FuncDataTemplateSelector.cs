/*
 * Wraps a delegate as a DataTemplateSelector, so template choice for each item and container is
 * made by the function given at construction.
 */
using System;

using DataTemplate = Xamarin.Forms.DataTemplate;
using BindableObject = Xamarin.Forms.BindableObject;
using DataTemplateSelector = Xamarin.Forms.DataTemplateSelector;

namespace Belnono.UI.Common.Controls
{
    public sealed class FuncDataTemplateSelector : DataTemplateSelector
    {
        readonly Func<object, BindableObject, DataTemplate> _selector;

        public FuncDataTemplateSelector(Func<object, BindableObject, DataTemplate> selector)
        {
            _selector = selector;
        }

        /// <summary>
        /// The chosen template is whatever the delegate returns.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return _selector(item, container);
        }
    }
}
