namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Controls;
public enum ControlType
{
    None,
    DataGridViewRow,
    ListViewItem,
    // names the program's comparers use for the same two kinds of row
    GridView = DataGridViewRow,
    ListView = ListViewItem
};
