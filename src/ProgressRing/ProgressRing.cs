using System.Windows.Controls;

namespace PELRETEC.ProgressRing
{
    /// <summary>
    /// The busy indicator of the Progress panel: an indeterminate bar that runs while shown.
    /// </summary>
    public class ProgressRing : ProgressBar
    {
        public ProgressRing()
        {
            IsIndeterminate = true;
            Width = 200;
            Height = 8;
        }
    }
}
