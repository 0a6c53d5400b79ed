// Stand-in for Xamarin.CommunityToolkit's Effects (ShadowEffect, CornerRadiusEffect, TouchEffect): attached values a renderer reads.
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>
    /// Setting these, as with CornerRadiusEffect, only stores the values here; the toolkit's
    /// setters also attach the effect so that a renderer draws it.
    /// </summary>
    public static class ShadowEffect
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(ShadowEffect), Color.Default);

        public static readonly BindableProperty RadiusProperty =
            BindableProperty.CreateAttached("Radius", typeof(double), typeof(ShadowEffect), -1d);

        public static Color GetColor(BindableObject bindable) => (Color)bindable.GetValue(ColorProperty);

        public static void SetColor(BindableObject bindable, Color value) => bindable.SetValue(ColorProperty, value);

        public static double GetRadius(BindableObject bindable) => (double)bindable.GetValue(RadiusProperty);

        public static void SetRadius(BindableObject bindable, double value) => bindable.SetValue(RadiusProperty, value);
    }

    public static class CornerRadiusEffect
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.CreateAttached("CornerRadius", typeof(CornerRadius), typeof(CornerRadiusEffect), default(CornerRadius));

        public static CornerRadius GetCornerRadius(BindableObject bindable) => (CornerRadius)bindable.GetValue(CornerRadiusProperty);

        public static void SetCornerRadius(BindableObject bindable, CornerRadius value) => bindable.SetValue(CornerRadiusProperty, value);
    }

    public static class TouchEffect
    {
        /// <summary>
        /// Nothing in this stub ever runs LongPressCommand; the toolkit's TouchEffect runs it once
        /// a press is held for LongPressDuration.
        /// </summary>
        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.CreateAttached("LongPressCommand", typeof(ICommand), typeof(TouchEffect), null);

        public static readonly BindableProperty LongPressDurationProperty =
            BindableProperty.CreateAttached("LongPressDuration", typeof(int), typeof(TouchEffect), 500);

        public static ICommand GetLongPressCommand(BindableObject bindable) => (ICommand)bindable.GetValue(LongPressCommandProperty);

        public static void SetLongPressCommand(BindableObject bindable, ICommand value) => bindable.SetValue(LongPressCommandProperty, value);

        public static int GetLongPressDuration(BindableObject bindable) => (int)bindable.GetValue(LongPressDurationProperty);

        public static void SetLongPressDuration(BindableObject bindable, int value) => bindable.SetValue(LongPressDurationProperty, value);
    }
}
