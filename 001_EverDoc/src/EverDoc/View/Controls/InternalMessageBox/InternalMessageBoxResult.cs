/*
 * Delegate type that takes a WPF MessageBoxResult and returns nothing, used for result callbacks.
 */
using System.Windows;

namespace EverDoc.View.Controls.InternalMessageBox;

public delegate void ReadyFunc(MessageBoxResult b);
