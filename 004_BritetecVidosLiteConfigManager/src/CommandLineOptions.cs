/*
 * Command-line options for the configuration tool, parsed by CommandLineParser, with two ways to
 * fill them. PreprocessCommandLineArgs rewrites slash-style and repeated device arguments into a
 * form the parser accepts. ParseExternalUrl turns a launch link into a device URL and a page
 * selection. Both routes end up adding to Devices, and ConfigureWebAppHost builds the web app host
 * settings from this same options object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Server;
using CommandLine;
using System.IO;
using System.Windows.Forms;
using System.Management;
using System.Runtime.CompilerServices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using System.Net.Http;
using System.Web;
using System.Collections.Specialized;
using Mivotra.Config.ConfigManager.Shared.Models;
using System.Security.Principal;
using System.Security;

namespace Britetec.VidosLite.ConfigManager
{
    public class CommandLineOptions : Settings.WebAppHost.CommandLineOptions
    {
        [Option("lang", Required = false, HelpText = "UI Language")]
        public string Language { get; set; } = String.Empty;

        [Option("buildConfigLibs", Required = false, HelpText = "Build configuration libraries.")]
        public bool BuildConfigLibs { get; set; }

        [Option("configLibsOutputPath", Required = false, HelpText = "Output path for configuration libraries.")]
        public string ConfigLibsOutputPath { get; set; } = String.Empty;

        [Option("referencedAssemblyPath", Required = false, HelpText = "Path to referenced assemblies.")]
        public string ReferencedAssemblyPath { get; set; } = String.Empty;

        [Option("url", Required = false, HelpText = "External URL to open.")]
        public string Url { get; set; } = String.Empty;

        /// <summary>
        /// Separator ',' lets one token carry several devices; PreprocessCommandLineArgs relies on
        /// this when it joins repeated device options into one.
        /// </summary>
        [Option("device", Required = false, Separator = ',', HelpText = "Device URL(s) to restore. Multiple devices can be specified separated by commas or by using the option multiple times.")]
        public IEnumerable<string> Devices { get; set; } = Enumerable.Empty<string>();

        [Option("page", Required = false, HelpText = "Page to select.")]
        public string Page { get; set; } = String.Empty;

        [Option("wait", Required = false, Default = 0, HelpText = "Wait time in seconds before starting.")]
        public int Wait { get; set; } = -1;

        [Option("httpacl", Required = false, HelpText = "Register HTTP ACL.")]
        public bool HttpACL { get; set; }

        [Option("cert", Required = false, HelpText = "Certificate management.")]
        public bool Cert { get; set; }

        [Option("dontCheckConcurrentApp", Required = false, HelpText = "Skip concurrent application check.")]
        public bool DontCheckConcurrentApp { get; set; }

        [Option("TestAut", Required = false, HelpText = "Enable test automation mode.")]
        public bool TestAut { get; set; }

        /// <summary>The configuration server to connect to (RemoteControl.Command reads it for the System tab).</summary>
        [Option("ConnectToDbServer", Required = false, HelpText = "URL of the configuration server to connect to.")]
        public string ConnectToDbServer { get; set; } = String.Empty;

        public Settings.WebAppHost WebAppHost { get; set; }

        public void ConfigureWebAppHost()
        {
            WebAppHost = new Settings.WebAppHost(this);
        }

        /// <summary>
        /// Turns a link into one device URL appended to Devices, and sets Page from the btcmPage
        /// query value. Page becomes null when that value is absent. The concurrent-app check is
        /// switched off for such launches.
        /// </summary>
        public void ParseExternalUrl(string urlText)
        {
            Uri uri = new Uri(urlText);
            string path = uri.AbsolutePath;
            if (path == "/")
            {
                path = "";
            }

            NameValueCollection queryParams = HttpUtility.ParseQueryString(uri.Query);
            Page = queryParams?.Get("btcmPage");
            Url urlInfo = new Url(urlText);
            // btcmInsecure=true switches the device URL to plain http; any other or missing value
            // leaves the protocol as parsed.
            if (Boolean.TryParse(queryParams?.Get("btcmInsecure"), out Boolean proto) && proto)
            {
                urlInfo.Protocol = "http";
            }

            // A path made of a slash plus 32 letters or digits is taken as a credential. It
            // becomes the password with user name "cookie", and the path is dropped from the
            // device URL.
            if (!String.IsNullOrEmpty(path) && path.Length == 33 && path[0] == '/' && path.Skip(1).All(c => Char.IsLetterOrDigit(c)) == true)
            {
                urlInfo.Username = "cookie";
                urlInfo.Password = path.Substring(1);
                path = "";
            }

            // ParseQueryString on an empty string gives a collection whose ToString yields a
            // URL-encoded query string.
            NameValueCollection myQueryParams = HttpUtility.ParseQueryString(String.Empty);
            if (queryParams != null)
            {
                // Example: "?btcmPage=p&btcmLine=2&mac=x&a=1" gives Page "p" and suffix
                // "?line=2&a=1"; mac and every other btcm-prefixed key are dropped.
                foreach (var key in queryParams.Keys.OfType<string>())
                {
                    if (key != null)
                    {
                        if (key == "mac")
                        {
                            continue;
                        }

                        if (key == "btcmLine")
                        {
                            myQueryParams["line"] = queryParams[key];
                        }

                        if (!key.StartsWith("btcm"))
                        {
                            myQueryParams[key] = queryParams[key];
                        }
                    }
                }
            }

            urlInfo.Suffix = path + (myQueryParams.Count > 0 ? "?" + myQueryParams.ToString() : String.Empty);
            // The callback given to UseUnsafe appends the string it receives to Devices, creating
            // a list when Devices is null.
            urlInfo.UseUnsafe(u => Devices = Devices == null ? new List<string> { u } : Devices.Append(u));

            DontCheckConcurrentApp = true;
        }

        /// <summary>
        /// Example: "/lang:de /cert" becomes "--lang", "de", "--cert"; "-ConnectToDbServer=u" becomes
        /// "--ConnectToDbServer=u". "--device a --device=b"
        /// becomes "--device", "a,b", placed after all other arguments, and a "--device" with no
        /// following value is dropped.
        /// </summary>
        public static string[] PreprocessCommandLineArgs(string[] args)
        {
            var preprocessed = new List<string>();
            foreach (var arg in args)
            {
                if (arg.StartsWith("/") && arg.Length > 1)
                {
                    // Find the first colon or equals sign as a separator; a second slash before it
                    // makes the argument an absolute path (Linux), which is passed on as it is.
                    int sep = -1;
                    bool path = false;
                    for (int i = 1; i < arg.Length; i++)
                    {
                        if (arg[i] == '/')
                        {
                            path = true;
                            break;
                        }
                        if (arg[i] == ':' || arg[i] == '=')
                        {
                            sep = i;
                            break;
                        }
                    }

                    if (path)
                    {
                        preprocessed.Add(arg);
                    }
                    // sep > 1 requires a non-empty name before the separator; otherwise everything
                    // after the slash is passed on as one flag name.
                    else if (sep > 1)
                    {
                        string optionName = arg.Substring(1, sep - 1);
                        string optionValue = arg.Substring(sep + 1);
                        preprocessed.Add($"--{optionName}");
                        // The value becomes a separate token, so "/device:a" enters the device
                        // merge below just like "--device a".
                        preprocessed.Add(optionValue);
                    }
                    else
                    {
                        preprocessed.Add($"--{arg.Substring(1)}");
                    }
                }
                else if (arg.Length > 2 && arg[0] == '-' && char.IsLetter(arg[1]) && char.IsLetter(arg[2]))
                {
                    // a long name after a single dash ("-ConnectToDbServer=URL") is the option of that name
                    preprocessed.Add("-" + arg);
                }
                else
                {
                    preprocessed.Add(arg);
                }
            }

            // Before forwarding to CommandLineParser, collapse every --device
            // option into a single comma-joined token; the parser reports a
            // duplicate error when the same option is given more than once.
            List<string> merged = new List<string>();
            List<string> devices = new List<string>();
            for (int i = 0; i < preprocessed.Count; i++)
            {
                string current = preprocessed[i];
                if (string.Equals(current, "--device", StringComparison.OrdinalIgnoreCase))
                {
                    if (i + 1 < preprocessed.Count)
                    {
                        devices.Add(preprocessed[i + 1]);
                        // Skips the consumed value so it is not also copied as a standalone
                        // argument.
                        i++;
                    }
                }
                else if (current.StartsWith("--device=", StringComparison.OrdinalIgnoreCase))
                {
                    devices.Add(current.Substring("--device=".Length));
                }
                else
                {
                    merged.Add(current);
                }
            }

            if (devices.Count > 0)
            {
                merged.Add("--device");
                merged.Add(string.Join(",", devices));
            }

            return merged.ToArray();
        }
    }
}
