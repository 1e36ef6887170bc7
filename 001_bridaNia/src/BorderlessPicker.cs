/*
 * Picker subclass with an empty constructor, adding no behavior itself.
 */
using Xamarin.Forms;

namespace bridaNia
{
    public class BorderlessPicker : Picker
    {
        public BorderlessPicker()
        {
        }
    }
}
