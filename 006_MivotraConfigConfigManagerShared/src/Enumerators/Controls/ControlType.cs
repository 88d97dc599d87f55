namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Controls;
public enum ControlType
{
    None,
    DataGridViewRow,
    ListViewItem
};
