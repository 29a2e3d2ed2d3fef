namespace Melrotro.App.Settings.PageViews {
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Data;
    using Avalonia.Input;
    using Avalonia.Interactivity;
    using Avalonia.Media;
    using Avalonia.Media.Imaging;
    using Avalonia.Styling;


    public sealed partial class LiveActivitiesPageView : UserControl {
        /// <summary>
        /// InitializeComponent loads the paired axaml layout; the view holds no logic, all state
        /// comes from the bound view model.
        /// </summary>
        public LiveActivitiesPageView() => this.InitializeComponent();
    }
}
