/*
 * Declares a factory that builds a view model from a runtime type.
 */
using System;

namespace Veldevik.ExtensibilityStudio.ProjectConverter.UI.Mvvm
{
    internal interface IViewModelFactory
    {
        ViewModelBase CreateViewModel(Type viewModelType);
    }
}
