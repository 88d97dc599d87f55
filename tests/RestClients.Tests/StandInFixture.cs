// Starts the package-repository stand-in (stubs/PackageRepositoryStandIn) on a free loopback port over a folder of
// three packages, and registers both clients as the program does (HostConfiguration + AddApiHttpClients with
// PackageRepositoryUri + "api/v1").
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;

namespace RestClients.Tests
{
    /// <summary>
    /// xUnit creates one instance per test class that asks for it, and disposes it after that
    /// class's tests, ending the process and removing the folder.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        public const string NewId = "6f1c2a44-0d8e-4c1e-9a57-1b2f0c9d7e11";
        public const string BaseId = "0b7e3c55-21aa-4f0e-8c3d-5e6f7a8b9c00";
        public const string OtherPlatformId = "a2d4e6f8-1357-4bdf-8ace-0246813579bd";

        private readonly Process m_process;
        /// <summary>
        /// Each fixture instance gets its own temp folder, so classes running at the same time
        /// never share package or download files.
        /// </summary>
        public readonly string PackageFolder = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Downloads land inside PackageFolder, so the recursive delete in Dispose also removes
        /// them.
        /// </summary>
        public string DownloadFolder => Path.Combine(PackageFolder, "downloads");
        public readonly IServiceProvider Services;

        public StandInFixture()
        {
            Directory.CreateDirectory(PackageFolder);
            WritePackage(NewId, "7.80.0128", "CPP7.3", "cpp73_7.80.fw", 200000, BaseId);
            WritePackage(BaseId, "7.60.0010", "CPP7.3", "cpp73_7.60.fw", 3000, null);
            WritePackage(OtherPlatformId, "9.10.0001", "CPP4", "cpp4_9.10.fw", 100, null);

            // Binding to port 0 lets the OS pick a free port. The listener is stopped right away
            // so the child process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PackageRepositoryStandIn.exe");
            // Under Mono the exe is started through mono, with its quoted path as the first
            // argument. Otherwise it runs directly. The arguments are then the port and the quoted
            // folder.
            bool mono = Type.GetType("Mono.Runtime") != null;
            m_process = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + port + " \"" + PackageFolder + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // ReadLine blocks until the child prints, so no request is sent before it listens.
            m_process.StandardOutput.ReadLine(); // the first line comes once the listener runs

            var services = new ServiceCollection();
            services.AddLogging();
            Uri repository = new Uri(new Uri("http://127.0.0.1:" + port + "/"), "api/v1");
            new Mivotra.PackageRepository.Client.Generated.Client.HostConfiguration(services).AddApiHttpClients(client => client.BaseAddress = repository);
            new Mivotra.DownloadManager.Client.Generated.Client.HostConfiguration(services).AddApiHttpClients(configureClient: client => client.BaseAddress = repository, configureHttpClientBuilder: null);
            Services = services.BuildServiceProvider();
        }

        private void WritePackage(string id, string version, string platform, string file, int size, string dependency)
        {
            var content = new byte[size];
            // Seeding Random with the size makes the bytes depend only on the size. The three
            // sizes differ, so the three files differ.
            new Random(size).NextBytes(content);
            File.WriteAllBytes(Path.Combine(PackageFolder, file), content);
            // For BaseId this writes
            // {"version":"7.60.0010","file":"cpp73_7.60.fw","platforms":["CPP7.3"]}. A
            // "dependencies" array is added only when a dependency is given.
            File.WriteAllText(Path.Combine(PackageFolder, id + ".json"),
                $"{{\"version\":\"{version}\",\"file\":\"{file}\",\"platforms\":[\"{platform}\"]" + (dependency == null ? "}" : $",\"dependencies\":[\"{dependency}\"]}}"));
        }

        public void Dispose()
        {
            // Kill is skipped if the process already ended. The folder is deleted afterwards
            // either way.
            if (!m_process.HasExited) m_process.Kill();
            Directory.Delete(PackageFolder, true);
        }
    }
}
