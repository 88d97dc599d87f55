// The assembly's title, product name (telemetry names its service by it) and version (VersionInfo reads them) and access for
// the test project to the program's internal classes.
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("ConfigManager")]
[assembly: AssemblyProduct("ConfigManager")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("Britetec.VidosLite.ConfigManager.Tests")]
[assembly: InternalsVisibleTo("Britetec.VidosLite.ConfigManager.Devices.Tests")]
[assembly: InternalsVisibleTo("Britetec.VidosLite.ConfigManager.Sql.Tests")]
[assembly: InternalsVisibleTo("Britetec.VidosLite.ConfigManager.SystemData.Tests")]
[assembly: InternalsVisibleTo("Mivotra.Config.ConfigManager.WebAppsHost.Tests")]
[assembly: InternalsVisibleTo("Britetec.VidosLite.ConfigManager.Pages.Tests")]
[assembly: InternalsVisibleTo("Britetec.VidosLite.ConfigManager.GridView.Tests")]
[assembly: InternalsVisibleTo("Britetec.VidosLite.ConfigManager.Components.Tests")]
[assembly: InternalsVisibleTo("Britetec.VidosLite.ConfigManager.Transfer.Tests")]
[assembly: InternalsVisibleTo("Britetec.VidosLite.ConfigManager.Search.Tests")]
