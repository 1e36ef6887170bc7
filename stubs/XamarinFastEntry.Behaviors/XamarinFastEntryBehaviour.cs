// Stand-in for XamarinFastEntry's entry behaviour (not served): lays the digits typed into the Mask ('#' a digit, other characters as written) and cuts at MaxLength.
using System.Text;
using Xamarin.Forms;

namespace XamarinFastEntrySample.FastEntry
{
    public class XamarinFastEntryBehaviour : Behavior<Entry>
    {
        public string Mask { get; set; }
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            var text = Format(e.NewTextValue ?? "");
            if (entry.Text != text)
                entry.Text = text;
        }

        string Format(string input)
        {
            var digits = new StringBuilder();
            foreach (var c in input)
                if (char.IsDigit(c))
                    digits.Append(c);

            var text = new StringBuilder();
            int next = 0;
            // A literal is written only when a digit follows it, so deleting back over "-" or "/" works.
            for (int i = 0; i < Mask.Length && next < digits.Length; i++)
                text.Append(Mask[i] == '#' ? digits[next++] : Mask[i]);

            if (MaxLength > 0 && text.Length > MaxLength)
                text.Length = MaxLength;
            return text.ToString();
        }
    }
}
