// Stand-in for AbCommons.ViewModels.BaseViewModel of the maker's AbCommons library: change
// notification for view models, for one instance or, by property name, for all of them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AbCommons.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        // Every view model alive, for InvokePropertyChangedStatic; weak so that none is kept alive.
        private static readonly List<WeakReference<BaseViewModel>> _instances = new List<WeakReference<BaseViewModel>>();
        private static int _pruneAt = 1024;

        public event PropertyChangedEventHandler PropertyChanged;

        public BaseViewModel()
        {
            lock (_instances)
            {
                if (_instances.Count >= _pruneAt)
                {
                    _instances.RemoveAll(reference => !reference.TryGetTarget(out _));
                    _pruneAt = Math.Max(1024, _instances.Count * 2);
                }
                _instances.Add(new WeakReference<BaseViewModel>(this));
            }
        }

        /// <summary>Sets the field and raises PropertyChanged; returns whether the value changed.</summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            InvokePropertyChanged(propertyName);
            return true;
        }

        public void InvokePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged of every view model alive, so that every
        /// binding to a property of that name reads it again.
        /// </summary>
        public static void InvokePropertyChangedStatic(string propertyName)
        {
            List<BaseViewModel> alive;
            lock (_instances)
            {
                alive = _instances.Select(reference => reference.TryGetTarget(out var viewModel) ? viewModel : null)
                    .Where(viewModel => viewModel != null)
                    .ToList();
            }
            foreach (var viewModel in alive)
            {
                viewModel.InvokePropertyChanged(propertyName);
            }
        }
    }
}
