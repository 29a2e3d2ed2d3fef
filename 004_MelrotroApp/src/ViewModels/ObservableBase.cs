using CommunityToolkit.Mvvm.ComponentModel;

namespace Melrotro.App.ViewModels;

/// The base of every view model: property change notification for the MVVM generators.
public abstract class ObservableBase : ObservableObject;
