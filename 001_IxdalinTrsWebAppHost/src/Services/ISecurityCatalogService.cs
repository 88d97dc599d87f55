/*
 * Verifies a web app's catalog, given as bytes or as a file path, against a target folder, and
 * checks the hash of a single file.
 */
namespace Ixdalin.Trs.WebApp.Host.Services;

#pragma warning disable SA1600

public interface ISecurityCatalogService
{
    bool VerifyCatalog(string webApp, byte[] catalogFileContent, string targetFolder);
    bool VerifyCatalog(string webApp, string catalogFilePath, string targetFolder);
    bool IsHashValid(string webApp, string path, string filePath);
}
