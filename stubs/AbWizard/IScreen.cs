// Stand-in for AbWizard.Screens.IScreen of the maker's AbWizard library: one step of a wizard.
using System.Windows.Controls;

namespace AbWizard.Screens
{
    public interface IScreen
    {
        /// <summary>Set by the wizard before ShowScreen; the screen may enable or disable it.</summary>
        Button ButtonNext { get; set; }

        /// <summary>Set by the wizard before ShowScreen.</summary>
        Button ButtonPrevious { get; set; }

        /// <summary>Called when the wizard shows the screen.</summary>
        void ShowScreen();

        /// <summary>Called when the wizard moves away from the screen.</summary>
        void LeaveScreen();
    }
}
