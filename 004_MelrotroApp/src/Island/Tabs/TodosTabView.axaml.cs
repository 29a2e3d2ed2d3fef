using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Markup.Xaml;
using Melrotro.Core.Island;

namespace Melrotro.App.Island.Tabs;

/// <summary>Task list: add, complete, prioritise and delete.</summary>
internal sealed partial class TodosTabView : UserControl
{
    private IslandPresentation? model;

    public TodosTabView()
    {
        InitializeComponent();
        NewTodo.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter && model is not null)
            {
                string? txt = NewTodo.Text;
                // Any non-empty text is added, including text made only of spaces; the box is
                // cleared only after a successful add.
                if (txt is { Length: > 0 })
                {
                    model.Host.Todos.Add(txt);
                    NewTodo.Text = "";
                    Refresh();
                }
            }
        };
    }

    public void Bind(IslandPresentation presentation)
    {
        model = presentation;
        Refresh();
    }

    public void Refresh()
    {
        if (model is null)
        {
            return;
        }

        // The whole list is cleared and rebuilt on every refresh, so handlers from old rows are
        // discarded with them.
        TodoList.Items.Clear();
        foreach (TodoItem item in model.Host.Todos.Visible(true, 30))
        {
            Grid row = new()
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto")
            };

            Button star = new()
            {
                Content = item.Priority ? "★" : "☆",
                Tag = item.Id,
                Margin = new Avalonia.Thickness(0, 0, 6, 0)
            };
            // Each handler captures this iteration's item, so it acts on that row's Id.
            star.Click += (_, _) =>
            {
                model.Host.Todos.TogglePriority(item.Id);
                Refresh();
            };

            CheckBox check = new()
            {
                Content = item.Title,
                IsChecked = item.Done,
                Margin = new Avalonia.Thickness(0, 0, 6, 0)
            };
            // No refresh follows, because the checkbox already shows its new state.
            check.Click += (_, _) => model.Host.Todos.ToggleDone(item.Id);

            Button del = new()
            {
                Content = "✕",
                Tag = item.Id
            };
            del.Click += (_, _) =>
            {
                model.Host.Todos.Delete(item.Id);
                Refresh();
            };

            row.Children.Add(star);
            Grid.SetColumn(star, 0);
            row.Children.Add(check);
            Grid.SetColumn(check, 1);
            row.Children.Add(del);
            // Column 2 is left empty, which keeps the delete button at the far right.
            Grid.SetColumn(del, 3);
            TodoList.Items.Add(row);
        }
    }
}
