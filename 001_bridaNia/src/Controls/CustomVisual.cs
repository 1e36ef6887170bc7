/*
 * An empty IVisual implementation with only a parameterless constructor.
 */
using Xamarin.Forms;

namespace bridaNia.Controls
{
    public class CustomVisual : IVisual
    {
        #region constructor
        public CustomVisual()
        {
        }
        #endregion 
    }
}
