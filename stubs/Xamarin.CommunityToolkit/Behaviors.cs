// Stand-in for Xamarin.CommunityToolkit's Behaviors.MaskedBehavior.
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    public class MaskedBehavior : Behavior<InputView>
    {
        public string Mask { get; set; }

        public char UnMaskedCharacter { get; set; } = 'X';

        protected override void OnAttachedTo(InputView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(InputView bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var view = (InputView)sender;
            if (string.IsNullOrEmpty(Mask) || string.IsNullOrEmpty(e.NewTextValue))
                return;
            var literals = Mask.Where(c => c != UnMaskedCharacter).ToArray();
            var raw = new string(e.NewTextValue.Where(c => !literals.Contains(c)).ToArray());
            var masked = new StringBuilder();
            var next = 0;
            foreach (var c in Mask)
            {
                if (next >= raw.Length)
                    break;
                masked.Append(c == UnMaskedCharacter ? raw[next++] : c);
            }
            if (masked.ToString() != view.Text)
                view.Text = masked.ToString();
        }
    }
}
