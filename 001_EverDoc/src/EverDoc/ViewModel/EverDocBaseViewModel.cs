/*
 * Holds the log and message hub shared by derived view models.
 */
using AbCommons.ViewModels;
using AbLog.Commons.Interfaces;
using Easy.MessageHub;

namespace EverDoc.ViewModel
{
    public class EverDocBaseViewModel : BaseViewModel
    {
        protected readonly IAbLog _log;
        protected readonly IMessageHub _messageHub;

        public EverDocBaseViewModel(IAbLog log, IMessageHub messageHub)
        {
            _log = log;
            _messageHub = messageHub;

            // Overrides run before the derived constructor body, so they may use these two fields
            // but not fields the derived class assigns.
            SubscribeToMessages();
        }

        protected virtual void SubscribeToMessages()
        {

        }
    }
}
