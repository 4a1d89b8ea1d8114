/*
 * Defines four automation list kinds as an int-backed enum numbered 0 to 3.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PELRETEC.Controls;

namespace PELRETEC.Controls
{
    /// <summary>
    /// Explicit values keep each number fixed even if members are reordered.
    /// </summary>
    public enum AutomationList : int
    {
        Base = 0,
        Advanced = 1,
        WinUpdate = 2,
        Pro = 3,
    }
}
