/*
 * One setting that differs between
 * two backups of a device, with its value in each (DiffrencesView lists them).
 */
namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public class ConfigDiffrence
    {
        public string Name { get; set; }
        public string ValueRevA { get; set; }
        public string ValueRevB { get; set; }
    }
}
