/*
 * Reads an embedded manifest resource into a byte array, by default from this helper's own
 * assembly.
 */
using System.IO;
using System.Reflection;
using Org.BouncyCastle.Security;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

public static class ResourcesHelper
{
    public static byte[] GetEmbeddedResource(Assembly assembly, string resourceName)
    {
        if (assembly == null)
        {
            throw new InvalidParameterException("The parameter assembly is required");
        }

        if (string.IsNullOrEmpty(resourceName))
        {
            throw new InvalidParameterException("The parameter resourceName is required");
        }

        // Resource names are prefixed with the assembly's simple name, so "x.json" in an assembly
        // named "A" is looked up as "A.x.json"; a missing resource raises FileNotFoundException.
        string fullResourceName = assembly.GetName().Name + "." + resourceName;

        using Stream stream = assembly.GetManifestResourceStream(fullResourceName)
            ?? throw new FileNotFoundException($"Embedded resource '{fullResourceName}' not found.");
        using var reader = new BinaryReader(stream);
        return reader.ReadBytes((int)stream.Length);
    }

    public static byte[] GetEmbeddedResource(string resourceName)
    {
        return GetEmbeddedResource(typeof(ResourcesHelper).Assembly, resourceName);
    }
}
