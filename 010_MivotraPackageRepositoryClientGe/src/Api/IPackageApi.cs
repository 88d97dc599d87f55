/*
 * The contract of PackageApi (find the packages for a system fingerprint, read one package, list
 * package summaries for several systems) and the response interfaces of its operations.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mivotra.PackageRepository.Client.Generated.Client;
using Mivotra.PackageRepository.Client.Generated.Model;

namespace Mivotra.PackageRepository.Client.Generated.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IPackageApi : IApi
    {
        /// <summary>The events raised after each call</summary>
        PackageApiEvents Events { get; }

        /// <summary>Get the details of one package (GET /packages/{packageId})</summary>
        Task<IGetPackageApiResponse> GetPackageAsync(string packageId, CancellationToken cancellationToken = default);

        /// <summary>As GetPackageAsync, but null when the call fails</summary>
        Task<IGetPackageApiResponse> GetPackageOrDefaultAsync(string packageId, CancellationToken cancellationToken = default);

        /// <summary>Get the packages for a system fingerprint (GET /packages?fingerprint=)</summary>
        Task<IGetPackagesApiResponse> GetPackagesAsync(SystemFingerprint fingerprint, CancellationToken cancellationToken = default);

        /// <summary>As GetPackagesAsync, but null when the call fails</summary>
        Task<IGetPackagesApiResponse> GetPackagesOrDefaultAsync(SystemFingerprint fingerprint, CancellationToken cancellationToken = default);

        /// <summary>Get package summaries for several systems, keyed as the request (POST /packages)</summary>
        Task<IListPackageSummariesApiResponse> ListPackageSummariesAsync(Dictionary<string, SystemFingerprint> requestBody, CancellationToken cancellationToken = default);

        /// <summary>As ListPackageSummariesAsync, but null when the call fails</summary>
        Task<IListPackageSummariesApiResponse> ListPackageSummariesOrDefaultAsync(Dictionary<string, SystemFingerprint> requestBody, CancellationToken cancellationToken = default);
    }

    /// <summary>The <see cref="IApiResponse"/> of GetPackage</summary>
    public interface IGetPackageApiResponse : IOk<PackageDetails>, INotFound<Problem>, IUnauthorized<Problem>
    {
    }

    /// <summary>The <see cref="IApiResponse"/> of GetPackages</summary>
    public interface IGetPackagesApiResponse : IOk<InlineObject>, IBadRequest<Problem>, IUnauthorized<Problem>
    {
    }

    /// <summary>The <see cref="IApiResponse"/> of ListPackageSummaries</summary>
    public interface IListPackageSummariesApiResponse : IOk<Dictionary<string, SystemPackageResult>>, IBadRequest<Problem>, IUnauthorized<Problem>
    {
    }
}
