// Stand-in for Rg.Plugins.Popup's ScaleAnimation (not served): the in/out scale animation settings a popup page carries.
using Rg.Plugins.Popup.Enums;

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public EasingType EasingIn { get; set; }
        public EasingType EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}
