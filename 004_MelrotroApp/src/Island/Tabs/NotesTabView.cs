using Avalonia.Controls;

namespace Melrotro.App.Island.Tabs;

/// <summary>
/// Bloquinho: captura rápida (hoje só campo local + lista, sem persistência ainda).
/// </summary>
internal sealed partial class NotesTabView : UserControl
{
    private IslandPresentation? model;

    public NotesTabView()
    {
        // Named controls are only assigned by InitializeComponent, so it must run before NoteList
        // or Editor are touched.
        InitializeComponent(true);
        NoteList.Items.Add("edit landing page spanish content");
        Editor.Text = "• edit landing page spanish content\n• add french content too\n• update component design";
        // Index 0 puts the newest note on top; each click adds another identical entry.
        NewNote.Click += (_, _) => NoteList.Items.Insert(0, "Nova nota");
    }

    public void Bind(IslandPresentation presentation)
    {
        model = presentation;
    }
}
