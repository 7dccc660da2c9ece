// Stand-in for AbCommons.Commands.RelayCommandGeneric<T> of the maker's AbCommons library: a
// RelayCommand whose parameter is of type T.
using System;

namespace AbCommons.Commands
{
    public class RelayCommandGeneric<T> : RelayCommand
    {
        public RelayCommandGeneric(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommandGeneric(Action<T> execute, Predicate<T> canExecute)
            : base(parameter => execute((T)parameter), canExecute == null ? null : parameter => canExecute((T)parameter))
        {
        }
    }
}
