using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RisCaptureLib
{
    /// <summary>
    /// Determines placement of ResizeThumb (for example the position of Cursor)
    /// </summary>
    internal enum ResizeThumbPlacement
    {
        /// <summary>
        /// There is no ResizeThumb
        /// </summary>
        None,
        /// <summary>
        /// Top-Left corner
        /// </summary>
        LeftTop,
        /// <summary>
        /// The central part of Top border
        /// </summary>
        TopCenter,
        /// <summary>
        /// Top-Right corner
        /// </summary>
        RightTop,
        /// <summary>
        /// The central part of right border
        /// </summary>
        RightCenter,
        /// <summary>
        /// Bottom-Right corner
        /// </summary>
        RightBottom,
        /// <summary>
        /// The central part of Bottom border
        /// </summary>
        BottomCenter,
        /// <summary>
        /// Bottom-Left corner
        /// </summary>
        LeftBottom,
        /// <summary>
        /// The central part of Left border
        /// </summary>
        LeftCenter,
    }
}
