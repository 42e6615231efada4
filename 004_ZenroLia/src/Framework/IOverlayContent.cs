using System;
using System.Windows;

namespace ZenroLia.Framework
{
    /// <summary>
    /// VR HUD 可承载的内容契约。
    /// </summary>
    public interface IOverlayContent
    {
        /// <summary>
        /// 真正渲染进 overlay 纹理的 UI 树。
        /// </summary>
        UIElement Visual { get; }

        /// <summary>
        /// VR 光标点击坐标。
        /// </summary>
        void OnVrClick(Point position);

        /// <summary>
        /// VR 光标移动坐标。
        /// </summary>
        void OnVrMouseMove(Point position);

        /// <summary>
        /// hover 是否发生变化。
        /// </summary>
        event EventHandler? HoverChanged;

        /// <summary>
        /// Separate press and release events with the cursor position, unlike the single click
        /// callback above.
        /// </summary>
        void OnVrMouseButton(bool isDown, Point position);
        /// <summary>
        /// Vertical scroll amount reported together with the cursor position.
        /// </summary>
        void OnVrScroll(float yDelta, Point position);
    }
}
