// Stand-in for Rg.Plugins.Popup: where a popup moves in from and out to (the project uses Center only).
namespace Rg.Plugins.Popup
{
    public enum MoveAnimationOptions
    {
        Center
    }
}
