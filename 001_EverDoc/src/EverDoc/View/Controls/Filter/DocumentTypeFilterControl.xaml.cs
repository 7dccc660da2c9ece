/*
 * Code-behind for a collapsible filter section. Each click handled by TriggerContent folds or
 * unfolds List by switching its height between zero and automatic, and turns Arrow -90 degrees
 * around its centre while folded. _contentVisible starts true, matching the unfolded state.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using UserControl = System.Windows.Controls.UserControl;

namespace EverDoc.View.Controls.Filter
{
    /// <summary>
    /// Interaktionslogik für DocumentTypeFilterControl.xaml
    /// </summary>
    public partial class DocumentTypeFilterControl : UserControl
    {
        private bool _contentVisible;

        public DocumentTypeFilterControl()
        {
            InitializeComponent();
            _contentVisible = true;
        }

        private void TriggerContent(object sender, MouseButtonEventArgs e)
        {
            if (_contentVisible) {
                Arrow.RenderTransform = new RotateTransform(-90, Arrow.ActualWidth / 2, Arrow.ActualHeight / 2);
                List.Height = 0;
                _contentVisible = false;
            } else {
                Arrow.RenderTransform = new RotateTransform(0, Arrow.ActualWidth / 2, Arrow.ActualHeight / 2);
                // Double.NaN is the Auto height, so the list sizes to its items again.
                List.Height = Double.NaN;
                _contentVisible = true;
            }
        }
    }
}
