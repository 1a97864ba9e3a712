/*
 * Defines attached boolean properties that attach or detach a routing effect whenever their value
 * changes, plus the effect for the mixed caps case. Both properties send their change callbacks
 * through one generic handler that is keyed by effect type. Setting a property to true adds a
 * fresh effect instance to the element. Setting it to false removes the first effect of that type.
 */
using System.Linq;
using FFImageLoading;
using Xamarin.Forms;

namespace Belnono.UI.Common.Effects
{
    public class HasMixedCapsEffect : RoutingEffect
    {
        [Preserve]
        public HasMixedCapsEffect()
            : base($"{nameof(Belnono)}.{nameof(HasMixedCapsEffect)}")
        { }
    }

    public static class ViewEffects
    {
        /// <summary>
        /// The effect type is passed as the declaring type. The default of false means no effect is
        /// attached until the property is set to true.
        /// </summary>
        public static readonly BindableProperty IsTransparentWebViewProperty =
            BindableProperty.CreateAttached(
                "IsTransparentWebView",
                typeof(bool),
                typeof(TransparentWebViewEffect),
                false,
                BindingMode.OneWay,
                null,
                OnIsTransparentWebViewChanged
            );

        public static bool GetIsTransparentWebView(this BindableObject view)
            => (bool)view.GetValue(IsTransparentWebViewProperty);

        public static void SetIsTransparentWebView(this BindableObject view, bool value)
            => view.SetValue(IsTransparentWebViewProperty, value);

        private static void OnIsTransparentWebViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            HandlePropertyHasChanged<TransparentWebViewEffect>(bindable, oldValue, newValue);
        }

        /// <summary>
        /// Works like the transparent web view property, but drives HasMixedCapsEffect.
        /// </summary>
        public static readonly BindableProperty HasMixedCapsProperty =
            BindableProperty.CreateAttached(
                "HasMixedCaps",
                typeof(bool),
                typeof(HasMixedCapsEffect),
                false,
                BindingMode.OneWay,
                null,
                OnHasMixedCapsChanged
            );

        public static bool GetHasMixedCaps(this BindableObject view)
        => (bool)view.GetValue(HasMixedCapsProperty);

        public static void SetHasMixedCaps(this BindableObject view, bool value)
            => view.SetValue(HasMixedCapsProperty, value);

        private static void OnHasMixedCapsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            HandlePropertyHasChanged<HasMixedCapsEffect>(bindable, oldValue, newValue);
        }

        /// <summary>
        /// Any bindable that is not an Element is ignored. T needs a parameterless constructor so a
        /// new instance can be made for each add.
        /// </summary>
        private static void HandlePropertyHasChanged<T>(BindableObject bindable, object oldValue, object newValue)
            where T : RoutingEffect, new()
        {
            if (bindable is Element element)
            {
                // A null or non-bool value is treated the same as false and takes the removal
                // path.
                if (newValue is bool value && value)
                {
                    element.Effects.Add(new T());
                }
                else
                {
                    // Effects are matched by type, so only the first T found is removed even if
                    // several were added.
                    Effect effect = element.Effects.FirstOrDefault(e => e is T);
                    if (effect != null)
                    {
                        element.Effects.Remove(effect);
                    }
                }
            }
        }
    }
}
