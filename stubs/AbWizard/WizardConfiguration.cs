// Stand-in for AbWizard.WizardConfiguration of the maker's AbWizard library: what a WizardWindow
// shows.
using System.Collections.Generic;
using System.Windows.Media;
using AbWizard.Screens;

namespace AbWizard
{
    public class WizardConfiguration
    {
        private readonly List<IScreen> _screens = new List<IScreen>();

        public ImageSource HeaderImage { get; set; }

        public ImageSource Icon { get; set; }

        public string CaptionButtonNext { get; set; }

        public string CaptionButtonPrevious { get; set; }

        public string CaptionButtonFinish { get; set; }

        public string CaptionButtonAbort { get; set; }

        /// <summary>The screens in the order they were added.</summary>
        public IReadOnlyList<IScreen> Screens => _screens;

        public void AddScreen(IScreen screen)
        {
            _screens.Add(screen);
        }
    }
}
