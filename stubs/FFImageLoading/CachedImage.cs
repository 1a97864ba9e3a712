// Stand-in for the FFImageLoading packages (Forms, Svg.Forms, Transformations; not served by any
// registry): plain image views with the members the app sets; nothing is loaded or drawn.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace FFImageLoading
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }
}

namespace FFImageLoading.Transformations
{
    using FFImageLoading.Work;

    public class TintTransformation : ITransformation
    {
        public TintTransformation(int r, int g, int b, int a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public int R { get; }
        public int G { get; }
        public int B { get; }
        public int A { get; }

        public bool EnableSolidColor { get; set; }
    }
}

namespace FFImageLoading.Forms
{
    using FFImageLoading.Work;

    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();

        /// <summary>
        /// Nothing is drawn here, so there is no image to load again.
        /// </summary>
        public void ReloadImage()
        {
        }
    }
}

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage
    {
    }
}
