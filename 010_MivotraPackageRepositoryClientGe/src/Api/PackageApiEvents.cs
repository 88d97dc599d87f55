/*
 * Exposes a success event and an error event for each of three package operations, raised by
 * internal Execute methods that wrap the response or exception in event args. Each Execute method
 * invokes its event only when a handler is subscribed, so with none it does nothing.
 */
using System;
using Mivotra.PackageRepository.Client.Generated.Client;

namespace Mivotra.PackageRepository.Client.Generated.Api
{
    public class PackageApiEvents
    {
        public event EventHandler<ApiResponseEventArgs> OnGetPackage;

        public event EventHandler<ExceptionEventArgs> OnErrorGetPackage;

        /// <summary>
        /// The null-conditional invoke reads the delegate once, so a handler removed concurrently
        /// cannot cause a null reference here.
        /// </summary>
        internal void ExecuteOnGetPackage(PackageApi.GetPackageApiResponse apiResponse) => OnGetPackage?.Invoke(this, new ApiResponseEventArgs(apiResponse));

        /// <summary>
        /// Handlers get the exception inside ExceptionEventArgs; this method does not rethrow it.
        /// </summary>
        internal void ExecuteOnErrorGetPackage(Exception exception) => OnErrorGetPackage?.Invoke(this, new ExceptionEventArgs(exception));

        public event EventHandler<ApiResponseEventArgs> OnGetPackages;

        public event EventHandler<ExceptionEventArgs> OnErrorGetPackages;

        /// <summary>
        /// Handlers run synchronously on the caller's thread, so a handler's exception propagates
        /// to this method's caller.
        /// </summary>
        internal void ExecuteOnGetPackages(PackageApi.GetPackagesApiResponse apiResponse) => OnGetPackages?.Invoke(this, new ApiResponseEventArgs(apiResponse));

        internal void ExecuteOnErrorGetPackages(Exception exception) => OnErrorGetPackages?.Invoke(this, new ExceptionEventArgs(exception));

        public event EventHandler<ApiResponseEventArgs> OnListPackageSummaries;

        public event EventHandler<ExceptionEventArgs> OnErrorListPackageSummaries;

        internal void ExecuteOnListPackageSummaries(PackageApi.ListPackageSummariesApiResponse apiResponse) => OnListPackageSummaries?.Invoke(this, new ApiResponseEventArgs(apiResponse));

        internal void ExecuteOnErrorListPackageSummaries(Exception exception) => OnErrorListPackageSummaries?.Invoke(this, new ExceptionEventArgs(exception));
    }
}
