using System;
using System.IO;
using System.Reflection;

namespace Britetec.VidosLite.ConfigManager {
    
    public struct VersionInfo {

        public DateTime BuildTime {
            get {
                string location = Assembly.GetExecutingAssembly().Location;
                return string.IsNullOrEmpty(location) ? DateTime.UtcNow : File.GetLastWriteTimeUtc(location);
            }
        }

        public static string ProductVersion {
            get {
                string applicationName = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title;
                string applicationVersion = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
                var infoVersion = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                if (!string.IsNullOrEmpty(infoVersion) && infoVersion.Contains("-")) {
                    applicationVersion = infoVersion;
                }

                // if not official build we will remove string after "-" from applicationVersion
                int indexOfAnyDash = applicationVersion.IndexOfAny(new char[] { '+', '-' });
                if (indexOfAnyDash != -1 && applicationVersion.Length > indexOfAnyDash + 8) { // if "-" is with commit info (7 ciffers) or if it is "-beta" or "-alpha"

                    try {
                        // if build part of the version = 0 and patch >0 than build is equal to "-patch*" -> it is official version, no need to skip the middle part
                        var version = new Version(applicationVersion.Substring(0, indexOfAnyDash));
                        if (version.Build == 0) {
                            applicationVersion = applicationVersion.Substring(0, indexOfAnyDash + 8);
                        } else {
                            applicationVersion = applicationVersion.Substring(0, indexOfAnyDash);
                        }
                    } catch (Exception) {
                        applicationVersion = applicationVersion.Substring(0, indexOfAnyDash + 8);
                    }
                }

                if (string.IsNullOrEmpty(applicationVersion)) { // this should never happen
                    applicationVersion = "99.99.999";
                }

                return applicationVersion;
            }
        }

        public static string ShortVersion {
            get {
                string applicationVersion = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
                if (string.IsNullOrEmpty(applicationVersion)) {
                    applicationVersion = "99.99.999";
                }
                return applicationVersion;
            }
        }
    }
}
