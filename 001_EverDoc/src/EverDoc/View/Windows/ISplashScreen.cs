/*
 * Splash screen contract with one method that passes text messages and another that signals
 * loading is complete.
 */
namespace EverDoc.View.Windows
{
    public interface ISplashScreen
    {
        void AddMessage(string message);

        void LoadComplete();
    }
}
