/*
 * Lets callers read and toggle whether the world overlay is open and be told when that changes.
 */
namespace ZenroLia.Framework
{
    /// <summary>
    /// 面板控制器。
    /// </summary>
    public interface IOverlayPanelController
    {
        bool IsWorldOverlayOpen { get; }
        void ToggleWorldOverlay();
        event EventHandler? WorldOverlayStateChanged;
    }
}
