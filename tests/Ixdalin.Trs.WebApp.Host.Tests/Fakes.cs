// Test doubles for the interfaces the program implements (005): the host service and its camera, access and
// software-update services, over one in-memory camera that answers RCP commands from a table.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Trs.WebApp.Host.Exceptions;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Ixdalin.Trs.WebApp.Host.Models;
using Mivotra.Config.Openface.Generated.Models;
using Mivotra.SoftwareUpdate.Server.Generated.Models;

namespace Ixdalin.Trs.WebApp.Host.Tests
{
    /// <summary>
    /// Serves exactly one camera, CameraId. Each camera call except RebootAsync first passes the id
    /// through Check, so any other id raises CameraNotFoundException, which the tests see as a 404.
    /// Tests fill Replies to script RCP answers and read Sent to see what reached the camera.
    /// </summary>
    public sealed class FakeCameraService : ICameraService
    {
        public static readonly Guid CameraId = Guid.Parse("11111111-2222-3333-4444-555555555555");

        /// <summary>
        /// Keyed by opcode and num. A num of -1 answers any num, because SendRcpCommandAsync falls
        /// back to it when there is no exact entry. Tests add entries while the server reads them
        /// on its own threads.
        /// </summary>
        public readonly ConcurrentDictionary<(uint Opcode, int Num), byte[]> Replies = new();
        /// <summary>
        /// Filled before the reply lookup, so commands that end in the 501 error are recorded too.
        /// </summary>
        public readonly ConcurrentQueue<(uint Opcode, int Num, byte[] Payload)> Sent = new();

        /// <summary>
        /// Raised only by PingAsync.
        /// </summary>
        public event EventHandler<CameraStateEventArgs> CameraStateChanged;

        /// <summary>
        /// Every call builds a new Camera, so PingAsync's Connected state does not stick: a later
        /// GetCameraAsync reports Undefined again.
        /// </summary>
        private static Camera NewCamera() => new() { Id = CameraId, Name = "Cam 1", State = Camera.StateEnum.Undefined };

        private static void Check(Guid cameraId)
        {
            if (cameraId != CameraId)
            {
                throw new CameraNotFoundException(cameraId);
            }
        }

        public Task<Camera> GetCameraAsync(Guid cameraId, CancellationToken cancellationToken)
        {
            Check(cameraId);
            return Task.FromResult(NewCamera());
        }

        /// <summary>
        /// A single group named "All" with an empty id, holding the one camera and no subgroups.
        /// The listing test reads [0]["cameras"][0]["id"] from it.
        /// </summary>
        public Task<List<Group>> GetGroupedCamerasAsync(CancellationToken cancellationToken)
            => Task.FromResult(new List<Group> { new() { Id = Guid.Empty, Name = "All", Cameras = [NewCamera()], Groups = [] } });

        /// <summary>
        /// The event is raised synchronously before the result is returned, so subscribers see the
        /// Connected state before the caller does.
        /// </summary>
        public Task<Camera> PingAsync(Guid cameraId, CancellationToken cancellationToken)
        {
            Check(cameraId);
            var camera = NewCamera();
            camera.State = Camera.StateEnum.Connected;
            CameraStateChanged?.Invoke(this, new CameraStateEventArgs(camera));
            return Task.FromResult(camera);
        }

        /// <summary>
        /// Fixed bytes around the video line cast to byte, and width is ignored. For example,
        /// videoLine 1 gives FF D8 01 FF D9, which the snapshot test compares.
        /// </summary>
        public Task<byte[]> GetSnapshotAsync(Guid cameraId, int videoLine, int width, CancellationToken cancellationToken)
        {
            Check(cameraId);
            return Task.FromResult(new byte[] { 0xFF, 0xD8, (byte)videoLine, 0xFF, 0xD9 });
        }

        public Task<byte[]> GetDeviceImageAsync(Guid cameraId, CancellationToken cancellationToken)
            => GetSnapshotAsync(cameraId, 0, 0, cancellationToken);

        /// <summary>
        /// Throws when called rather than returning a faulted task, because the method is not
        /// async.
        /// </summary>
        public Task<IDisposable> GetStreamAsync(Guid cameraId, int videoLine, int num, Action<byte[]> receiveRtpPacket, CancellationToken cancellationToken)
            => throw new NotSupportedException();

        /// <summary>
        /// Records the command, then picks a reply. For example, with Replies[(0x0A00, 2)] set, a
        /// call with num 2 returns that entry. Opcode 0x0B00 with no num looks up (0x0B00, 0) and
        /// then (0x0B00, -1), finds neither, and throws with status 501.
        /// </summary>
        public Task<byte[]> SendRcpCommandAsync(Guid cameraId, uint opcode, int? numDesc, byte[] payload, CancellationToken cancellationToken)
        {
            Check(cameraId);
            // A missing num is keyed as 0, so tests register such reads under num 0.
            var num = numDesc ?? 0;
            Sent.Enqueue((opcode, num, payload));
            // Any opcode with bit 0 set gets an empty reply and never consults Replies. The
            // network test finds its DNS write in Sent as the read opcode OR 1.
            if ((opcode & 1) == 1)
            {
                return Task.FromResult(Array.Empty<byte>());
            }
            // The exact num is tried first, so a specific entry overrides a -1 entry for the same
            // opcode.
            if (Replies.TryGetValue((opcode, num), out var reply) || Replies.TryGetValue((opcode, -1), out reply))
            {
                return Task.FromResult(reply);
            }
            throw new RcpCommandException("unknown command", cameraId, opcode, num, statusCode: 501);
        }

        public Task<HttpResponseMessage> SendServiceRequestAsync(Guid cameraId, HttpRequestMessage request, CancellationToken cancellationToken)
            => throw new NotSupportedException();

        /// <summary>
        /// Returns 204 for any id, since this method does not call Check.
        /// </summary>
        public Task<OperationResult> RebootAsync(Guid cameraId, CancellationToken cancellationToken)
            => Task.FromResult(new OperationResult { Status = 204 });
    }

    /// <summary>
    /// No-op access management. No client counts as authenticated as a user, detection yields null,
    /// and URL updates report success.
    /// </summary>
    public sealed class FakeAccessManagementService : IAccessManagementService
    {
        public Task UpdateCameraCredentialsAsync(Guid cameraId, string userName, string password, bool isService) => Task.CompletedTask;

        public bool IsCurrentClientAuthenticatedAsUser(Guid cameraId, string userName) => false;

        public Task<INsDevice> DetectCameraAsync(Guid cameraId, CancellationToken cancellationToken) => Task.FromResult<INsDevice>(null);

        public Task<bool> UpdateCameraUrlAsync(Guid cameraId, string ipv4, string ipv6) => Task.FromResult(true);
    }

    /// <summary>
    /// Keeps jobs in memory, keyed by a new GUID string. Jobs never change status after
    /// StartUpdateAsync creates them as Pending.
    /// </summary>
    public sealed class FakeSoftwareUpdateService : ISoftwareUpdateService
    {
        private readonly ConcurrentDictionary<string, UpdateResponse> jobs = new();

        public Task<Capabilities> GetCapabilitiesAsync(CancellationToken cancellationToken) => Task.FromResult(new Capabilities { Scheduling = false });

        public Task<IReadOnlyList<UpdateResponse>> GetUpdatesAsync(CancellationToken cancellationToken)
            => Task.FromResult<IReadOnlyList<UpdateResponse>>(jobs.Values.ToList());

        /// <summary>
        /// An unknown id yields null. The test expects the server to answer that with 404.
        /// </summary>
        public Task<UpdateResponse> GetUpdateAsync(string updateId, CancellationToken cancellationToken)
            => Task.FromResult(jobs.TryGetValue(updateId, out var job) ? job : null);

        /// <summary>
        /// Creates one DeviceUpdate per target, copying the fingerprint and package id. Nothing
        /// here rejects an empty target list.
        /// </summary>
        public Task<StartUpdateJob202Response> StartUpdateAsync(UpdateRequest updateRequest, CancellationToken cancellationToken)
        {
            var id = Guid.NewGuid().ToString();
            jobs[id] = new UpdateResponse
            {
                UpdateId = id,
                Status = UpdateResponse.StatusEnum.Pending,
                Devices = updateRequest.Targets.Select(t => new DeviceUpdate { SystemFingerprint = t.SystemFingerprint, PackageId = t.PackageId }).ToList()
            };
            return Task.FromResult(new StartUpdateJob202Response { UpdateId = id });
        }

        /// <summary>
        /// Yields the job's current state once and then ends. Task.Yield makes the first step
        /// asynchronous, and an unknown id throws KeyNotFoundException when enumeration starts.
        /// </summary>
        public async IAsyncEnumerable<UpdateResponse> GetUpdateProgressAsync(string updateId, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            await Task.Yield();
            yield return jobs[updateId];
        }
    }

    /// <summary>
    /// Takes the FakeCameraService singleton, so the server and the tests share one camera table.
    /// Telemetry and navigations are queued for tests to inspect.
    /// </summary>
    public sealed class FakeHostService : IHostService
    {
        public FakeHostService(FakeCameraService cameraService)
        {
            CameraService = cameraService;
        }

        public ICameraService CameraService { get; }

        public IAccessManagementService AccessManagementService { get; } = new FakeAccessManagementService();

        public ISoftwareUpdateService SoftwareUpdateService { get; } = new FakeSoftwareUpdateService();

        public readonly ConcurrentQueue<string> Telemetry = new();
        public readonly ConcurrentQueue<Uri> Navigations = new();

        public Task SubmitTelemetryAsync(string path, string data, string traceParent, string traceState, CancellationToken cancellationToken)
        {
            // Path and data are joined by one space, for example "v1/traces {...}", which is the
            // form the telemetry test matches. The trace headers are dropped.
            Telemetry.Enqueue(path + " " + data);
            return Task.CompletedTask;
        }

        public Task<HostInfo> GetHostInfoAsync(CancellationToken cancellationToken) => Task.FromResult(new HostInfo());

        public Task<HostActionsResult> NavigateAsync(IEnumerable<Guid> cameraIds, Uri url, CancellationToken cancellationToken)
        {
            // Only the URL is recorded; the camera ids are ignored.
            Navigations.Enqueue(url);
            return Task.FromResult(new HostActionsResult { Success = true, Message = "ok" });
        }
    }
}
