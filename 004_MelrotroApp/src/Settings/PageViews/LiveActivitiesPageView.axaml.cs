/*
 * Avalonia user control whose constructor just loads its paired XAML layout.
 */
namespace Melrotro.App.Settings.PageViews {
    using Avalonia.Controls;


    public sealed partial class LiveActivitiesPageView : UserControl {
        public LiveActivitiesPageView() => this.InitializeComponent();
    }
}
