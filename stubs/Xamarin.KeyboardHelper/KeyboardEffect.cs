// Stand-in for Xamarin.KeyboardHelper: whether an entry's soft keyboard is shown and whether it takes focus.
using Xamarin.Forms;

namespace Xamarin.KeyboardHelper
{
    public static class KeyboardEffect
    {
        /// <summary>
        /// Unlike the library, whose change handlers attach a KeyboardEnableEffect, setting these
        /// properties here only stores the value.
        /// </summary>
        public static readonly BindableProperty EnableKeyboardProperty =
            BindableProperty.CreateAttached("EnableKeyboard", typeof(bool), typeof(KeyboardEffect), true);

        public static readonly BindableProperty RequestFocusProperty =
            BindableProperty.CreateAttached("RequestFocus", typeof(bool), typeof(KeyboardEffect), false);

        public static bool GetEnableKeyboard(BindableObject view) => (bool)view.GetValue(EnableKeyboardProperty);

        public static void SetEnableKeyboard(BindableObject view, bool value) => view.SetValue(EnableKeyboardProperty, value);

        public static bool GetRequestFocus(BindableObject view) => (bool)view.GetValue(RequestFocusProperty);

        public static void SetRequestFocus(BindableObject view, bool value) => view.SetValue(RequestFocusProperty, value);
    }

    public class KeyboardEnableEffect : RoutingEffect
    {
        public KeyboardEnableEffect() : base("KeyboardHelper.KeyboardEnableEffect")
        {
        }
    }
}
