/*
 * Turns generated C# source in an output folder into a 64-bit DLL with debug information. Compile
 * first writes AssemblyInfo.cs into that folder through CreateAssemblyInfo. It takes the title
 * from ConfigXmlCollection.LibNames, the GUID from the per-type table and the version from
 * VersionInfo.ShortVersion. It then compiles that file together with
 * "<libFileNameNoExtension>.cs", which must already exist in the same folder.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections {
    /// <summary>
    /// Compiles generated code to DLL.
    /// - create assembly source C#
    /// - copile ConfigXmlLib.cs AssemblyInfo.cs
    /// - Add parameters
    /// - Compile source from file
    /// </summary>
    public class ConfigXmlLibCompiler {
        private const string DeviceLib = "2e51fe9c-4418-4908-81e2-5149aaceaaef";
        private const string SystemLib = "74f9e6d1-c3e0-4c98-9f1e-4cb86802bf72";
        /// <summary>
        /// Only Devices and Preferences have an entry, so Compile throws KeyNotFoundException for
        /// any other collection type.
        /// </summary>
        private static readonly Dictionary<CollectionType, string> GUIDs = new Dictionary<CollectionType, string>
            {
                { CollectionType.Devices, DeviceLib },
                { CollectionType.Preferences, SystemLib }
            };

        public static void CreateAssemblyInfo(string name, string uuid, string version, string target) {
            // Keeps only the part before the first hyphen, so "1.2.3-beta" becomes "1.2.3".
            // Because the check is pos > 0, a string with no hyphen, or one starting with a
            // hyphen, is left unchanged.
            int pos = version.IndexOf("-");
            if (pos > 0) {
                version = version.Substring(0, pos);
            }

            // The doubled quotes produce literal quotes in the generated file. Name, uuid and
            // version are inserted as given, without escaping.
            string srcAssemblyInfo
                = $@"using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
[assembly: AssemblyTitle(""{name} Configuration Manager"")]
[assembly: AssemblyDescription("""")]
[assembly: AssemblyConfiguration("""")]
[assembly: AssemblyCompany(""MIVOTRA"")]
[assembly: AssemblyProduct(""Configuration Manager"")]
[assembly: AssemblyCopyright(""Copyright © 2005-2026 MIVOTRA B.V."")]
[assembly: AssemblyTrademark("""")]
[assembly: AssemblyCulture("""")]
[assembly: Guid(""{uuid}"")]
[assembly: AssemblyVersion(""{version}"")]
";
            // Overwrites any existing file at the target path.
            File.WriteAllText(target, srcAssemblyInfo);
        }

        public static CompilerResults Compile(CollectionType collectionType, string pathOutput, string libFileNameNoExtension, string referencedAssemblyPath) {
            CodeDomProvider cs = CodeDomProvider.CreateProvider("CSharp");

            // Prepare compiler parameters:
            string assembly = Path.Combine(pathOutput, libFileNameNoExtension + ".dll");
            CompilerParameters parameters = new CompilerParameters();
            parameters.OutputAssembly = assembly;
            parameters.IncludeDebugInformation = true;
            // The resulting DLL can only be loaded into 64-bit processes.
            parameters.CompilerOptions = "/platform:x64";
            parameters.ReferencedAssemblies.Add(referencedAssemblyPath);
            parameters.ReferencedAssemblies.Add("System.Windows.Forms.dll");

            string assInfoCs = Path.Combine(pathOutput, "AssemblyInfo.cs");
            // This must run before compiling, because srcFiles names this same file.
            CreateAssemblyInfo(
                ConfigXmlCollection.LibNames[collectionType],
                GUIDs[collectionType],
                VersionInfo.ShortVersion,
                assInfoCs);
            // The same file is also embedded into the DLL as a resource, in addition to being
            // compiled.
            parameters.EmbeddedResources.Add(assInfoCs);

            // Source errors do not throw. They are reported in the Errors collection of the
            // returned CompilerResults.
            string[] srcFiles = {
                Path.Combine(pathOutput,    libFileNameNoExtension + ".cs"),
                Path.Combine(pathOutput,    "AssemblyInfo.cs")            };

            // Compile
            return cs.CompileAssemblyFromFile(parameters, srcFiles);
        }

    }
}
