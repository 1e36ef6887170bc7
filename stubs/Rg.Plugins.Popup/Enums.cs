// Stand-in for Rg.Plugins.Popup's animation enums (not served): the values the app's popups set.
namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center }

    public enum EasingType { SinIn, SinOut }
}
