using System.Windows.Controls;

namespace EverDoc.View.Controls
{
    /// <summary>
    /// The running bar shown while work goes on (the old views named it from the namespace
    /// CODE.Framework.Wpf.Theme.Metro.Controls without an assembly, i.e. from this project).
    /// It runs for as long as it is visible.
    /// </summary>
    public class LinearProgressAnimation : ProgressBar
    {
        public LinearProgressAnimation()
        {
            IsIndeterminate = true;
        }
    }
}
