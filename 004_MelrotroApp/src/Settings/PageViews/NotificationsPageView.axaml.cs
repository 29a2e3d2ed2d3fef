/*
 * Avalonia user control with no logic beyond loading its markup.
 */
using Avalonia.Controls;

namespace Melrotro.App.Settings.PageViews;

public sealed partial class NotificationsPageView : UserControl
{
    public NotificationsPageView()
    {
        this.InitializeComponent();
    }
}
