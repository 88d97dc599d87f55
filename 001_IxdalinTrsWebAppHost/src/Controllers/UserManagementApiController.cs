/*
 * Provides REST endpoints that list, add, update and delete camera user accounts, and that report
 * user configuration limits, running each request against several cameras at once. Each endpoint
 * gets an operation id, a results dictionary and a per-camera callback from PrepareAsyncOperation.
 * It then builds a Task.Run work item holding one task per camera, reports each camera's
 * OperationResult through the callback, and passes the work task to ExecuteOperationAsync to
 * produce the response. Cameras are driven by numbered RCP read/write commands whose replies
 * ResponseHelper.ConvertResult turns into either a typed response or an error result. Add and
 * update first probe for force-password mode, then apply or relax the camera's password policy
 * before writing user settings and updating the host's stored credentials.
 */
using Ixdalin.Trs.WebApp.Host.Exceptions;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Ixdalin.Trs.WebApp.Host.Helpers;
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Mivotra.Config.Openface.Generated.Controllers;
using Mivotra.Config.Openface.Generated.Models;
using Mivotra.Net.KaitaiStructs;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static Ixdalin.Trs.WebApp.Host.Controllers.UserManagementApiController;

namespace Ixdalin.Trs.WebApp.Host.Controllers;

/// <summary>
/// Overrides the generated controller's actions. Every action follows the same shape: a local
/// work() function starts a Task.Run that awaits Task.WhenAll over the cameras, each camera reports
/// exactly one outcome through the callback on every exit path, and ExecuteOperationAsync receives
/// the started task together with the original cameraIds list.
/// </summary>
public class UserManagementApiController : Mivotra.Config.Openface.Generated.Controllers.UserManagementApiController
{

    /// <summary>
    /// Shared by all actions and by ResponseHelper.ConvertResult, which logs conversion failures
    /// through it.
    /// </summary>
    private readonly ILogger<CameraApiController> _Logger;
    /// <summary>
    /// Provides CameraService, which sends the RCP commands and reboots cameras, and
    /// AccessManagementService, which holds the per-camera credentials the host uses.
    /// </summary>
    private readonly IHostService _Host;
    /// <summary>
    /// Passed to PrepareAsyncOperation and ExecuteOperationAsync. Its BrokerStopped token decides
    /// whether an asynchronous cancellation is reported as cancelled or as timed out.
    /// </summary>
    private readonly IEventBrokerService _EventBrokerService;
    /// <summary>
    /// Read lazily in ConfigureTempServiceUser for the configured initial password, so a change to
    /// the options is picked up on the next use.
    /// </summary>
    private readonly IOptions<HostOptions> _Options;

    /// <summary>
    /// Fallback limits reported by GetCamerasUserConfigOptions when the camera is in force-password
    /// mode or its mode cannot be read. The minimum username length is always reported from here.
    /// </summary>
    internal const int DefaultMinUsernameLength = 5;
    internal const int DefaultMaxUsernameLength = 31;
    /// <summary>
    /// Also the minimum length a configured initial password must reach before
    /// ConfigureTempServiceUser uses it instead of generating one.
    /// </summary>
    internal const int DefaultMinPasswordLength = 8;
    internal const int DefaultMaxPasswordLength = 19;
    /// <summary>
    /// The only username that may be updated while a camera is in force-password mode, and the name
    /// ConfigureTempServiceUser writes.
    /// </summary>
    internal const string ServiceUsername = "service";
    /// <summary>
    /// Requires at least one lowercase letter, one uppercase letter, one digit and one character
    /// from the listed special set, with a total length of at least 8. The pattern is also returned
    /// verbatim to clients as PasswordPolicy.
    /// </summary>
    internal const string RegexPasswordPolicy = @"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[!?#$%(){}\[\]*\-=.,;^_|~\\]).{8,}$";
    /// <summary>
    /// Compiled once and shared by every request. It is used for the force-password check in
    /// HandleInitialPassword and for the policy check in HandlePasswordPolicyAsync.
    /// </summary>
    private static readonly Regex PasswordPolicyRegex = new(RegexPasswordPolicy, RegexOptions.Compiled);

    /// <summary>
    /// Translates the API user group into the camera's enum for writes. Indexing with a value that
    /// has no entry throws KeyNotFoundException, which ExecuteUserOperationAsync turns into an
    /// internal server error result. GetUser uses this map in reverse.
    /// </summary>
    internal static readonly Dictionary<UserGroup, ConfAdvUserSettingsResponse.UserGroupEnum> UserGroupsMap = new()
    {
        { UserGroup.Administrator, ConfAdvUserSettingsResponse.UserGroupEnum.Administrator },
        { UserGroup.Operator, ConfAdvUserSettingsResponse.UserGroupEnum.Operator },
        { UserGroup.Viewer, ConfAdvUserSettingsResponse.UserGroupEnum.Viewer },
    };

    /// <summary>
    /// Same role as UserGroupsMap, for user types. Unknown is mapped explicitly, so every value
    /// listed here round-trips through GetUser.
    /// </summary>
    internal static readonly Dictionary<UserType, ConfAdvUserSettingsResponse.UserTypeEnum> UserTypesMap = new()
    {
        { UserType.Password, ConfAdvUserSettingsResponse.UserTypeEnum.Password },
        { UserType.Remote, ConfAdvUserSettingsResponse.UserTypeEnum.Remote },
        { UserType.Unknown, ConfAdvUserSettingsResponse.UserTypeEnum.Unknown },
    };

    /// <summary>
    /// Stores the injected services without further work; all camera access happens later inside
    /// the actions.
    /// </summary>
    public UserManagementApiController(ILogger<CameraApiController> logger, IHostService host, IEventBrokerService eventBrokerService, IOptions<HostOptions> options)
    {
        _Logger = logger;
        _Host = host;
        _EventBrokerService = eventBrokerService;
        _Options = options;
    }

    /// <summary>
    /// Command identifiers passed as uint to SendRcpCommandResultAsync. Entries ending in _r and _w
    /// differ only in their lowest bit.
    /// </summary>
    internal enum OpCode : uint
    {
        CONF_DEVICE_CAPABILITIES = 0xB600C30,
        CONF_ADV_USER_SETTINGS_r = 0xBDA0C30,
        CONF_ADV_USER_SETTINGS_w = 0xBDA0C31,
        CONF_ADV_USER_SETTINGS_LIST = 0xBDC0C30,
        CONF_ADV_USER_OPTIONS = 0xBD90C30,
        CONF_USER_AUTH_MODE = 0xBE30C30,
        CONF_SECURITY_COPROC_VERSION = 0xB930830,
        CONF_CERTIFICATE_USAGE_OPTIONS = 0xBF30C30,
        CONF_ACCESS_PROTECTION_ENFORCEMENT_r = 0xC670030,
        CONF_ACCESS_PROTECTION_ENFORCEMENT_w = 0xC670031,
        CONF_DISABLE_PASSWORD_POLICY_r = 0xC880030,
        CONF_DISABLE_PASSWORD_POLICY_w = 0xC880031,
    }

    /// <summary>
    /// Creates a user on each distinct camera. Cameras in force-password mode go through
    /// HandleInitialPassword first. A user that already exists yields 409, and a successful write
    /// yields 201.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "By design")]
    public override async Task<IActionResult> AddCamerasUser([FromQuery(Name = "cameraIds"), Required] List<Guid> cameraIds, [FromBody] User user, [FromQuery(Name = "sync")] bool? sync)
    {
        (Guid operationId, var results, var callback) = PrepareAsyncOperation(_EventBrokerService, sync);

        // A local function, so the Task.Run starts only when work() is evaluated in the
        // ExecuteOperationAsync call.
        Task work() => Task.Run(async () =>
        {
            // Distinct keeps a camera listed twice from being written twice concurrently. Each
            // camera's work is wrapped so that an exception becomes that camera's result instead
            // of faulting Task.WhenAll.
            await Task.WhenAll(cameraIds.Distinct().Select(cameraId => ExecuteUserOperationAsync(cameraId: cameraId, operationId: operationId, results: results, callback: callback, sync: sync, work: async () =>
                                 {
                                     // An error reading the capabilities is reported and stops
                                     // this camera. Otherwise the boolean decides whether the
                                     // initial-password path runs first.
                                     var (inForcePwdMode, modeResult) = await GetForcePwdModeAsync(cameraId: cameraId, sync: sync).ConfigureAwait(continueOnCapturedContext: false);
                                     // When HandleInitialPassword returns null, meaning the
                                     // temporary service user was written, the pattern fails and
                                     // control falls through to the normal creation path below.
                                     if (modeResult is not null)
                                     {
                                         callback?.Invoke(arg1: cameraId, arg2: modeResult);
                                         return;
                                     }
                                     else if (inForcePwdMode && await HandleInitialPassword(cameraId: cameraId, user: user, isCreate: true, sync: sync).ConfigureAwait(continueOnCapturedContext: false) is OperationResult initialPasswordResult)
                                     {
                                         callback?.Invoke(arg1: cameraId, arg2: initialPasswordResult);
                                         return;
                                     }
                                     else
                                     {
                                         // Each RCP call gets its own timeout source;
                                         // GetTimeoutCts receives sync so that synchronous and
                                         // asynchronous requests can be bounded differently.
                                         using var cts = GetTimeoutCts(sync: sync, timeoutMilliseconds: ControllerBaseExtensions.DefaultTimeoutMs);
                                         // The full user list is read so the username can be
                                         // checked for duplicates before anything is written.
                                         var responseListUsers = await SendRcpCommandResultAsync(cameraService: _Host.CameraService, cameraId: cameraId, command: (uint)OpCode.CONF_ADV_USER_SETTINGS_LIST, operation: (int)RcpOperation.Read, dataStore: default, cancellationToken: cts.Token).ConfigureAwait(continueOnCapturedContext: false);
                                         var (responseUserSettingsList, operationResultUserSettingsList) = ResponseHelper.ConvertResult<ConfAdvUserSettingsListResponse>(cameraId, responseListUsers, _Logger, "user list");
                                         if (operationResultUserSettingsList is not null)
                                         {
                                             callback?.Invoke(arg1: cameraId, arg2: operationResultUserSettingsList);
                                             return;
                                         }
                                         else if (responseUserSettingsList!.Items.Any(item => item.UserName == user.Username))
                                         {
                                             // Matching uses exact, case-sensitive string equality
                                             // on the username.
                                             callback?.Invoke(arg1: cameraId, arg2: OperationResultFactory.CreateConflict(title: "User Already Exists", detail: $"User '{user.Username}' already exists on camera {cameraId}."));
                                             return;
                                         }
                                         else
                                         {
                                             // An empty password does not go through the regex
                                             // check. It triggers HandleEmptyPasswordAsync, which
                                             // changes two camera settings and reboots the camera
                                             // before the user is written.
                                             if (user.Password.Length == 0)
                                             {
                                                 // A null result means the settings were changed and
                                                 // the reboot succeeded. Only a non-null result stops
                                                 // the creation.
                                                 if (await HandleEmptyPasswordAsync(cameraId: cameraId, operationId: operationId, sync: sync).ConfigureAwait(continueOnCapturedContext: false) is OperationResult emptyPasswordResult)
                                                 {
                                                     callback?.Invoke(arg1: cameraId, arg2: emptyPasswordResult);
                                                     return;
                                                 }
                                             }
                                             else if (await HandlePasswordPolicyAsync(cameraId: cameraId, password: user.Password, sync: sync).ConfigureAwait(continueOnCapturedContext: false) is OperationResult passwordPolicyResult)
                                             {
                                                 callback?.Invoke(arg1: cameraId, arg2: passwordPolicyResult);
                                                 return;
                                             }

                                             // Reached only after the password handling returned
                                             // null. ApplyUserSettingsAsync writes the user,
                                             // updates the host credentials and returns 201 on
                                             // success or the camera error otherwise.
                                             callback?.Invoke(cameraId, await ApplyUserSettingsAsync(
                                                 cameraId: cameraId,
                                                 userName: user.Username,
                                                 password: user.Password,
                                                 userGroup: UserGroupsMap[user.UserGroup],
                                                 userType: UserTypesMap[user.UserType],
                                                 sync: sync,
                                                 successStatusCode: System.Net.HttpStatusCode.Created).ConfigureAwait(continueOnCapturedContext: false));
                                         }
                                     }
                                 }))).ConfigureAwait(continueOnCapturedContext: false);
        });

        // Uses the original cameraIds list, duplicates included, while the per-camera work ran on
        // the distinct set.
        return await ExecuteOperationAsync(work: work(), operationId: operationId, results: results, cameraIds: cameraIds, eventBrokerService: _EventBrokerService, contentType: "application/vnd.mivotra.operation-result-map+json", sync: sync).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <inheritdoc cref="Mivotra.Config.Openface.Generated.Controllers.UserManagementApiController.DeleteCamerasUser(List{Guid}, string, bool?)"/>
    [HttpDelete]
    [Route("/api/v1/cameras/users/{username}", Order = 1)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "By design")]
    public override async Task<IActionResult> DeleteCamerasUser([FromQuery(Name = "cameraIds"), Required] List<Guid> cameraIds, [FromRoute(Name = "username"), Required] string username, [FromQuery(Name = "sync")] bool? sync)
    {
        (Guid operationId, var results, var callback) = PrepareAsyncOperation(_EventBrokerService, sync);

        // Deletes a user by name. Unlike add and update, cameras are not de-duplicated and not
        // wrapped in ExecuteUserOperationAsync, so an exception propagates out of Task.WhenAll
        // into the work task.
        Task work() => Task.Run(async () =>
        {
            await Task.WhenAll(cameraIds.Select(async cameraId =>
                                  {
                                      // Declared outside the using block so that the found entry
                                      // can still be used for the final write after the list
                                      // request's timeout source is disposed.
                                      ConfAdvUserSettingsResponse? user = null;
                                      using (var ctsInner = GetTimeoutCts(sync: sync, timeoutMilliseconds: ControllerBaseExtensions.DefaultTimeoutMs))
                                      {
                                          var user_list = await SendRcpCommandResultAsync(cameraService: _Host.CameraService, cameraId: cameraId, command: (uint)OpCode.CONF_ADV_USER_SETTINGS_LIST, operation: (int)RcpOperation.Read, dataStore: default, cancellationToken: ctsInner.Token).ConfigureAwait(continueOnCapturedContext: false);
                                          var (response, operationResult) = ResponseHelper.ConvertResult<ConfAdvUserSettingsListResponse>(cameraId, user_list, _Logger, "user list");
                                          if (operationResult is not null)
                                          {
                                              callback?.Invoke(arg1: cameraId, arg2: operationResult);
                                              return;
                                          }
                                          else
                                          {
                                              // The null-conditional chain turns a missing
                                              // response or a missing item list into a 404 below
                                              // rather than a NullReferenceException.
                                              user = response?.Items?.FirstOrDefault(item => item.UserName == username);
                                          }
                                          if (user is null)
                                          {
                                              callback?.Invoke(arg1: cameraId, arg2: OperationResultFactory.CreateNotFound(title: "User Not Found", detail: $"User '{username}' does not exist on camera {cameraId}."));
                                              return;
                                          }
                                      }

                                      // Deleting the account the current client is logged in with
                                      // is refused with a not-allowed result, so the host never
                                      // removes its own session credentials on that camera.
                                      if (_Host.AccessManagementService.IsCurrentClientAuthenticatedAsUser(cameraId: cameraId, userName: username))
                                      {
                                          callback?.Invoke(arg1: cameraId, arg2: OperationResultFactory.CreateNotAllowed(title: "Operation Not Allowed", detail: $"User '{username}' is currently authenticated on camera {cameraId} and cannot be deleted."));
                                          return;
                                      }

                                      // The removal is sent as a user-settings write that keeps
                                      // the existing group and carries an empty password and the
                                      // default user type. The result is 204 on success, and the
                                      // host credentials are updated with the empty password.
                                      callback?.Invoke(cameraId, await ApplyUserSettingsAsync(cameraId: cameraId, userName: username, password: string.Empty, userGroup: user.UserGroup, userType: default, sync: sync, successStatusCode: System.Net.HttpStatusCode.NoContent).ConfigureAwait(continueOnCapturedContext: false));
                                  })).ConfigureAwait(continueOnCapturedContext: false);
        });

        return await ExecuteOperationAsync(work: work(), operationId: operationId, results: results, cameraIds: cameraIds, eventBrokerService: _EventBrokerService, contentType: "application/vnd.mivotra.operation-result-map+json", sync: sync).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Converts a camera entry to the API model. The password is always blanked, so listing never
    /// returns secrets. Groups or types absent from the maps fall back to the default value of the
    /// API enum, because FirstOrDefault returns a default pair.
    /// </summary>
    private static User GetUser(ConfAdvUserSettingsResponse user)
    {
        return new()
        {
            Username = user.UserName is not null
                  ? user.UserName
                  : string.Empty,
            Password = string.Empty,
            UserGroup = UserGroupsMap.FirstOrDefault(kvp => kvp.Value == user.UserGroup).Key,
            UserType = UserTypesMap.FirstOrDefault(kvp => kvp.Value == user.UserType).Key
        };
    }

    /// <summary>
    /// Lists the users on each camera. An unreadable list gives that camera an error result; a
    /// missing item list gives it an empty JSON array.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "By design")]
    public override async Task<IActionResult> GetCamerasUsers([FromQuery(Name = "cameraIds"), Required] List<Guid> cameraIds, [FromQuery(Name = "sync")] bool? sync)
    {
        (Guid operationId, var results, var callback) = PrepareAsyncOperation(_EventBrokerService, sync);

        Task work() => Task.Run(async () =>
        {
            await Task.WhenAll(cameraIds.Select(async cameraId =>
            {
                using var cts = GetTimeoutCts(sync: sync, timeoutMilliseconds: ControllerBaseExtensions.DefaultTimeoutMs);
                var response = await SendRcpCommandResultAsync(cameraService: _Host.CameraService, cameraId: cameraId, command: (uint)OpCode.CONF_ADV_USER_SETTINGS_LIST, operation: (int)RcpOperation.Read, dataStore: default, cancellationToken: cts.Token).ConfigureAwait(continueOnCapturedContext: false);
                var (userList, operationResult) = ResponseHelper.ConvertResult<ConfAdvUserSettingsListResponse>(cameraId, response, _Logger, "user list");
                if (operationResult is not null)
                {
                    callback?.Invoke(arg1: cameraId, arg2: operationResult);
                    return;
                }
                else if (userList?.Items is not null)
                {
                    // Each entry goes through GetUser, so a camera reporting three users yields
                    // three User objects, all with empty passwords.
                    var users = userList.Items.Select(item => GetUser(item)).ToList();
                    callback?.Invoke(arg1: cameraId, arg2: OperationResultFactory.CreateJson(value: users));
                    return;
                }
                // Reached when the conversion succeeded but carried no items, so clients get []
                // instead of null.
                callback?.Invoke(arg1: cameraId, arg2: OperationResultFactory.CreateJson(value: new List<User>()));
            })).ConfigureAwait(continueOnCapturedContext: false);
        });

        // Uses a dedicated content type because the per-camera results carry user lists rather
        // than bare status outcomes.
        return await ExecuteOperationAsync(work: work(), operationId: operationId, results: results, cameraIds: cameraIds, eventBrokerService: _EventBrokerService, contentType: "application/vnd.mivotra.camera-users-result-map+json", sync: sync).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Updates a user on each distinct camera. The flow mirrors AddCamerasUser: force-password
    /// handling, existence check, password handling and write. The differences are that a missing
    /// user yields 404, success yields 200, and HandleInitialPassword runs with isCreate false.
    /// </summary>
    [HttpPut]
    [Route("/api/v1/cameras/users/{username}", Order = 1)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "By design")]
    public override async Task<IActionResult> UpdateCamerasUser([FromQuery(Name = "cameraIds"), Required] List<Guid> cameraIds, [FromRoute(Name = "username"), Required] string username, [FromBody] User user, [FromQuery(Name = "sync")] bool? sync)
    {
        (Guid operationId, var results, var callback) = PrepareAsyncOperation(_EventBrokerService, sync);

        Task work() => Task.Run(async () =>
        {
            await Task.WhenAll(cameraIds.Distinct().Select(cameraId => ExecuteUserOperationAsync(cameraId: cameraId, operationId: operationId, results: results, callback: callback, sync: sync, work: async () =>
                                 {
                                     // In force-password mode only the 'service' username passes
                                     // HandleInitialPassword, because isCreate is false.
                                     var (inForcePwdMode, modeResult) = await GetForcePwdModeAsync(cameraId: cameraId, sync: sync).ConfigureAwait(continueOnCapturedContext: false);
                                     if (modeResult is not null)
                                     {
                                         callback?.Invoke(arg1: cameraId, arg2: modeResult);
                                         return;
                                     }
                                     else if (inForcePwdMode && await HandleInitialPassword(cameraId: cameraId, user: user, isCreate: false, sync: sync).ConfigureAwait(continueOnCapturedContext: false) is OperationResult initialPasswordResult)
                                     {
                                         callback?.Invoke(arg1: cameraId, arg2: initialPasswordResult);
                                         return;
                                     }
                                     else
                                     {
                                         // The existence check below uses the Username from the
                                         // request body.
                                         using var cts = GetTimeoutCts(sync: sync, timeoutMilliseconds: ControllerBaseExtensions.DefaultTimeoutMs);
                                         var responseListUsers = await SendRcpCommandResultAsync(cameraService: _Host.CameraService, cameraId: cameraId, command: (uint)OpCode.CONF_ADV_USER_SETTINGS_LIST, operation: (int)RcpOperation.Read, dataStore: default, cancellationToken: cts.Token).ConfigureAwait(continueOnCapturedContext: false);
                                         var (responseUserSettingsList, operationResultUserSettingsList) = ResponseHelper.ConvertResult<ConfAdvUserSettingsListResponse>(cameraId, responseListUsers, _Logger, "user list");
                                         if (operationResultUserSettingsList is not null)
                                         {
                                             callback?.Invoke(arg1: cameraId, arg2: operationResultUserSettingsList);
                                             return;
                                         }
                                         else if (!responseUserSettingsList!.Items.Any(item => item.UserName == user.Username))
                                         {
                                             // This is the inverse of the add path: the update
                                             // proceeds only if exactly this case-sensitive name
                                             // is already listed.
                                             callback?.Invoke(arg1: cameraId, arg2: OperationResultFactory.CreateNotFound(title: "User Not Found", detail: $"User '{user.Username}' does not exist on camera {cameraId}."));
                                             return;
                                         }
                                         else
                                         {
                                             // As with creation, an empty password changes the
                                             // policy settings and reboots the camera before the
                                             // write, while a non-empty password goes through
                                             // HandlePasswordPolicyAsync.
                                             if (user.Password.Length == 0)
                                             {
                                                 if (await HandleEmptyPasswordAsync(cameraId: cameraId, operationId: operationId, sync: sync).ConfigureAwait(continueOnCapturedContext: false) is OperationResult emptyPasswordResult)
                                                 {
                                                     callback?.Invoke(arg1: cameraId, arg2: emptyPasswordResult);
                                                     return;
                                                 }
                                             }
                                             else if (await HandlePasswordPolicyAsync(cameraId: cameraId, password: user.Password, sync: sync).ConfigureAwait(continueOnCapturedContext: false) is OperationResult passwordPolicyResult)
                                             {
                                                 callback?.Invoke(arg1: cameraId, arg2: passwordPolicyResult);
                                                 return;
                                             }

                                             // Returns 200 on success. On failure it returns the
                                             // camera error from the settings write, and the host
                                             // credentials are then left unchanged.
                                             callback?.Invoke(cameraId, await ApplyUserSettingsAsync(
                                                 cameraId: cameraId,
                                                 userName: user.Username,
                                                 password: user.Password,
                                                 userGroup: UserGroupsMap[user.UserGroup],
                                                 userType: UserTypesMap[user.UserType],
                                                 sync: sync,
                                                 successStatusCode: System.Net.HttpStatusCode.OK).ConfigureAwait(continueOnCapturedContext: false));
                                         }
                                     }
                                 }))).ConfigureAwait(continueOnCapturedContext: false);
        });

        return await ExecuteOperationAsync(work: work(), operationId: operationId, results: results, cameraIds: cameraIds, eventBrokerService: _EventBrokerService, contentType: "application/vnd.mivotra.operation-result-map+json", sync: sync).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Reports per-camera limits for usernames and passwords. Order 0 lets this literal route win
    /// over the {username} template routes, which use Order 1.
    /// </summary>
    [HttpGet]
    [Route("/api/v1/cameras/users/options", Order = 0)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "By design")]
    public override async Task<IActionResult> GetCamerasUserConfigOptions([FromQuery(Name = "cameraIds"), Required] List<Guid> cameraIds, [FromQuery(Name = "sync")] bool? sync)
    {
        (Guid operationId, var results, var callback) = PrepareAsyncOperation(_EventBrokerService, sync);

        // Each camera is handled independently. There is no ExecuteUserOperationAsync wrapper
        // here, so exceptions reach Task.WhenAll.
        Task work() => Task.Run(async () =>
        {
            await Task.WhenAll(cameraIds.Select(async cameraId =>
            {
                var (inForcePwdMode, modeResult) = await GetForcePwdModeAsync(cameraId: cameraId, sync: sync).ConfigureAwait(continueOnCapturedContext: false);
                // An error reading the mode is not reported. The camera instead gets the built-in
                // defaults with InitialPasswordMode false, because the probe returns false
                // whenever it returns an error.
                if (inForcePwdMode || modeResult is not null)
                {
                    // Built entirely from constants. Example: a camera in force-password mode
                    // yields InitialPasswordMode true, usernames of 5 to 31 characters, passwords
                    // of 8 to 19 characters, and the full regex.
                    callback?.Invoke(arg1: cameraId, arg2: OperationResultFactory.CreateJson(new UsersOptions
                    {
                        InitialPasswordMode = inForcePwdMode,
                        MinUsernameLength = DefaultMinUsernameLength,
                        MaxUsernameLength = DefaultMaxUsernameLength,
                        MinPasswordLength = DefaultMinPasswordLength,
                        MaxPasswordLength = DefaultMaxPasswordLength,
                        PasswordPolicy = RegexPasswordPolicy
                    }));
                    return;
                }

                // The three reads run one after another, each with its own timeout source, and the
                // first failing read becomes the camera's result.
                using var cts = GetTimeoutCts(sync: sync, timeoutMilliseconds: ControllerBaseExtensions.DefaultTimeoutMs);
                var responseUserOptions = await SendRcpCommandResultAsync(cameraService: _Host.CameraService, cameraId: cameraId, command: (uint)OpCode.CONF_ADV_USER_OPTIONS, operation: (int)RcpOperation.Read, dataStore: default, cancellationToken: cts.Token).ConfigureAwait(continueOnCapturedContext: false);

                var (responseAdvUserOptions, operationResultAdvUserOptions) = ResponseHelper.ConvertResult<ConfAdvUserOptionsResponse>(cameraId, responseUserOptions, _Logger, "user options");
                if (operationResultAdvUserOptions is not null)
                {
                    callback?.Invoke(arg1: cameraId, arg2: operationResultAdvUserOptions);
                    return;
                }

                // Read so the minimum password length can reflect whether access protection is
                // enforced.
                using var cts2 = GetTimeoutCts(sync: sync, timeoutMilliseconds: ControllerBaseExtensions.DefaultTimeoutMs);
                var responseEnforcement = await SendRcpCommandResultAsync(cameraService: _Host.CameraService, cameraId: cameraId, command: (uint)OpCode.CONF_ACCESS_PROTECTION_ENFORCEMENT_r, operation: (int)RcpOperation.Read, dataStore: default, cancellationToken: cts2.Token).ConfigureAwait(continueOnCapturedContext: false);

                var (responseAccessProtectionEnforcement, operationResultEnforcement) = ResponseHelper.ConvertResult<ConfAccessProtectionEnforcementResponse>(cameraId, responseEnforcement, _Logger, "access protection enforcement");
                if (operationResultEnforcement is not null)
                {
                    callback?.Invoke(arg1: cameraId, arg2: operationResultEnforcement);
                    return;
                }

                // Read so the reported policy can be blanked when the camera has its password
                // policy disabled.
                using var cts3 = GetTimeoutCts(sync: sync, timeoutMilliseconds: ControllerBaseExtensions.DefaultTimeoutMs);
                var responsePasswordPolicy = await SendRcpCommandResultAsync(cameraService: _Host.CameraService, cameraId: cameraId, command: (uint)OpCode.CONF_DISABLE_PASSWORD_POLICY_r, operation: (int)RcpOperation.Read, dataStore: default, cancellationToken: cts3.Token).ConfigureAwait(continueOnCapturedContext: false);

                var (responseAccessPasswordPolicy, operationResultAccessPasswordPolicy) = ResponseHelper.ConvertResult<ConfAccessPasswordPolicyResponse>(cameraId, responsePasswordPolicy, _Logger, "disable password policy");
                if (operationResultAccessPasswordPolicy is not null)
                {
                    callback?.Invoke(arg1: cameraId, arg2: operationResultAccessPasswordPolicy);
                    return;
                }

                // Example: MaxUserNameLength 31, MaxPasswordLength 19, enforcement disabled and
                // policy disabled give min username 5, max username 31, min password 0, max
                // password 19 and an empty policy string. The null-forgiving operators rely on
                // ConvertResult returning a response whenever it returns no error.
                callback?.Invoke(arg1: cameraId, arg2: OperationResultFactory.CreateJson(new UsersOptions
                {
                    InitialPasswordMode = inForcePwdMode,
                    MinUsernameLength = DefaultMinUsernameLength,
                    MaxUsernameLength = (int)responseAdvUserOptions!.MaxUserNameLength,
                    MinPasswordLength = responseAccessProtectionEnforcement!.Enabled
                                ? DefaultMinPasswordLength
                                : 0,
                    MaxPasswordLength = (int)responseAdvUserOptions.MaxPasswordLength,
                    PasswordPolicy = responseAccessPasswordPolicy!.Disabled
                                ? string.Empty
                                : RegexPasswordPolicy
                }));
            })).ConfigureAwait(continueOnCapturedContext: false);
        });

        return await ExecuteOperationAsync(work: work(), operationId: operationId, results: results, cameraIds: cameraIds, eventBrokerService: _EventBrokerService, contentType: "application/vnd.mivotra.camera-users-options-result-map+json", sync: sync).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Reads the device capabilities to learn whether the camera requires an initial password. The
    /// tuple carries either the mode or the conversion error, never both as meaningful values.
    /// </summary>
    private async Task<(bool InForcePwdMode, OperationResult? Error)> GetForcePwdModeAsync(Guid cameraId, bool? sync)
    {
        using var cts = GetTimeoutCts(sync: sync, timeoutMilliseconds: ControllerBaseExtensions.DefaultTimeoutMs);
        // Uses the ConfigureAwait(false) form like the other helpers; the callers already run
        // inside Task.Run.
        var response = await SendRcpCommandResultAsync(cameraService: _Host.CameraService, cameraId: cameraId, command: (uint)OpCode.CONF_DEVICE_CAPABILITIES, operation: (int)RcpOperation.Read, dataStore: default, cancellationToken: cts.Token).ConfigureAwait(false);

        // A 423 Locked reply is itself treated as proof of force-password mode. It is checked
        // before ConvertResult, which would otherwise turn that status into an error result.
        if (response.Status == StatusCodes.Status423Locked)
        {
            return (true, null);
        }

        var (deviceCapabilities, operationResult) = ResponseHelper.ConvertResult<ConfDeviceCapabilitiesResponse>(cameraId, response, _Logger, "device capabilities");
        // On a failed conversion deviceCapabilities is null, so the result is (false, error). On
        // success with the flag clear it is (false, null).
        return (deviceCapabilities?.IsInForcePasswordMode ?? false, operationResult);
    }

    /////<returns>Null for success or an non-null OperationResult.</returns>
    private async Task<OperationResult?> HandleInitialPassword(Guid cameraId, User user, bool isCreate, bool? sync)
    {
        // Applies to both create and update: in force-password mode only an Administrator user of
        // type Password is accepted, and anything else is rejected with 400 before the camera is
        // contacted.
        if (user.UserGroup != UserGroup.Administrator || user.UserType != UserType.Password)
        {
            return OperationResultFactory.CreateBadRequest(
                title: "Invalid User Group or Type",
                detail: $"Camera {cameraId} is in force password mode. Only password based 'service' users can be configured.");
        }
        // Creation may use any username, while an update must target exactly "service" (ordinal
        // comparison, so "Service" is rejected).
        if (!isCreate && !ServiceUsername.Equals(user.Username, StringComparison.Ordinal))
        {
            return OperationResultFactory.CreateBadRequest(
                title: "Invalid Username",
                detail: $"Camera is in force password mode. Only the 'service' user can be configured.");
        }

        // A password that satisfies the policy is written directly. The non-null result, success
        // or failure, makes the caller report it and stop.
        if (PasswordPolicyRegex.IsMatch(user.Password))
        {
            // Mirrors the status codes the two public callers use on their normal paths: 201 for
            // create and 200 for update.
            var successStatusCode = isCreate
                ? System.Net.HttpStatusCode.Created
                : System.Net.HttpStatusCode.OK;

            return await ApplyUserSettingsAsync(
                cameraId: cameraId,
                userName: user.Username,
                password: user.Password,
                userGroup: UserGroupsMap[user.UserGroup],
                userType: UserTypesMap[user.UserType],
                sync: sync,
                successStatusCode: successStatusCode
            ).ConfigureAwait(false);
        }

        // A password that fails the policy, including an empty one, installs the 'service' user
        // with the configured or generated password. A null result here makes the caller continue
        // with its normal user path.
        return await ConfigureTempServiceUser(cameraId, sync).ConfigureAwait(false);
    }

    /// <summary>
    /// Writes the 'service' Administrator account with the configured initial password, or with a
    /// generated one when none of sufficient length is configured. The host's stored credentials
    /// are updated to match. Returns null on success or the camera's error result.
    /// </summary>
    private async Task<OperationResult?> ConfigureTempServiceUser(Guid cameraId, bool? sync)
    {
        // Appended to generated passwords so they contain a character from the policy's special
        // set.
        const string TemporaryPasswordSuffix = "!!!";
        var password = _Options.Value.InitialConfigurationPassword;
        SecureString? passwordTemp = null;
        // A configured password shorter than 8 characters is treated like a missing one and
        // replaced by a generated password.
        if (password is null || password.Length < DefaultMinPasswordLength)
        {
            var currentType = GetType();
            var majorVersion = currentType.Assembly.GetName().Version?.Major.ToString() ?? "1";
            // Twelve bytes from the cryptographic generator become twelve letters, so the
            // generated password has 12 letters, then the major version digits, then the suffix.
            var randomBytes = new byte[12];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(randomBytes);
            // Even positions become uppercase and odd positions lowercase, computed as base + byte
            // % 26. For example, bytes 3 and 30 give 'D' and 'e'. With major version 2 the result
            // ends in "2!!!", so upper case, lower case, digit and special character are all
            // present.
            var temporaryPassword = string.Concat(new string(randomBytes.Select((value, i) => (char)((i % 2 == 0 ? 'A' : 'a') + value % 26)).ToArray()), majorVersion, TemporaryPasswordSuffix);
            passwordTemp = temporaryPassword.ToSecureString();
            password = passwordTemp;
        }

        // Assigned inside the UseAsync callback, because the callback cannot return a value to
        // this method.
        OperationResult? operationResult = null;

        // The password is used only inside this callback, which receives it as a plain string for
        // the request and the credential update.
        await password.UseAsync(async pwd =>
        {

            var request = new ConfAdvUserSettingsRequest
                (username: ServiceUsername
                , password: pwd
                , userGroup: ConfAdvUserSettingsResponse.UserGroupEnum.Administrator
                , userType: ConfAdvUserSettingsResponse.UserTypeEnum.Password);

            using var cts = GetTimeoutCts(sync: sync, timeoutMilliseconds: ControllerBaseExtensions.DefaultTimeoutMs);
            var response = await SendRcpCommandResultAsync(
                cameraService: _Host.CameraService,
                cameraId: cameraId,
                command: (uint)OpCode.CONF_ADV_USER_SETTINGS_w,
                operation: (int)RcpOperation.Write,
                dataStore: request.ToBytes(),
                cancellationToken: cts.Token).ConfigureAwait(false);

            // Only success or failure matters here, so the reply is converted to EmptyResponse.
            var (_, op) = ResponseHelper.ConvertResult<EmptyResponse>(cameraId, response, _Logger, "configure temp user");

            if (op is not null)
            {
                operationResult = op;
                return;
            }

            // The trailing true registers the credentials as administrative, matching the
            // Administrator group written above.
            await _Host.AccessManagementService.UpdateCameraCredentialsAsync(cameraId, ServiceUsername, pwd, true).ConfigureAwait(false);
        }).ConfigureAwait(false);

        // Only the generated SecureString is disposed here; the configured password belongs to the
        // options object and is left alone.
        passwordTemp?.Dispose();
        return operationResult;
    }

    /// <summary>
    /// Runs one camera's work and turns any exception into that camera's error result, so one
    /// failing camera doesn't fault Task.WhenAll for the others.
    /// </summary>
    private async Task ExecuteUserOperationAsync(Guid cameraId, Guid operationId, IDictionary<Guid, OperationResult> results, Action<Guid, OperationResult>? callback, bool? sync, Func<Task> work)
    {
        try
        {
            await work().ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            // The reboot flag is false because this path covers the user operation as a whole;
            // HandleEmptyPasswordAsync maps its own reboot errors.
            var operationResult = GetUserOperationError(cameraId, operationId, sync, exception, false);
            // If results already holds an entry for this camera, the exception result is dropped
            // and the earlier entry is kept.
            if (!results.ContainsKey(cameraId))
            {
                callback?.Invoke(cameraId, operationResult);
            }
        }
    }

    /// <summary>
    /// Maps an exception to an HTTP-style OperationResult and logs it. The reboot flag only
    /// switches the wording between user operation and camera reboot.
    /// </summary>
    private OperationResult GetUserOperationError(Guid cameraId, Guid operationId, bool? sync, Exception exception, bool reboot)
    {
        var operationName = reboot ? "Camera reboot" : "User operation";
        var operationDescription = reboot ? "reboot" : "user operation";
        // Expected failures such as cancellation, timeouts, unknown cameras, a required initial
        // password and camera command errors are logged as warnings; anything else is logged as an
        // error.
        var logLevel = exception is OperationCanceledException or TimeoutException or CameraNotFoundException or InitialPasswordRequiredException or RcpCommandException
            ? LogLevel.Warning
            : LogLevel.Error;

        // Only the exception type name is logged, not its message or stack.
        _Logger.Log(logLevel, "{Operation} failed for camera {CameraId}, operation {OperationId}: {ExceptionType}", operationName, cameraId, operationId, exception.GetType().FullName);

        // Arms are tried in order. An RcpCommandException without a status code does not match its
        // arm and is mapped by the remaining ones.
        return exception switch
        {
            CameraNotFoundException => OperationResultFactory.CreateCameraNotFound(cameraId),
            InitialPasswordRequiredException => OperationResultFactory.CreateLocked(
                title: "Initial password not set",
                detail: $"Camera {cameraId} requires an initial password before the user operation can complete."),
            RcpCommandException rcpError when rcpError.StatusCode is int statusCode => OperationResultFactory.CreateProblemDetails(
                statusCode: statusCode,
                title: $"{operationName} failed",
                detail: $"The camera command failed for camera {cameraId}."),
            OperationCanceledException => OperationResultFactory.CreateRequestTimeout(
                title: (sync ?? false ? HttpContext.RequestAborted.IsCancellationRequested
                                   : _EventBrokerService.BrokerStopped.IsCancellationRequested)
                    ? $"{operationName} cancelled"
                    : $"{operationName} timeout",
                detail: (sync ?? false ? HttpContext.RequestAborted.IsCancellationRequested
                                   : _EventBrokerService.BrokerStopped.IsCancellationRequested)
                    ? $"The operation was cancelled while waiting for camera {cameraId}."
                    : $"Camera {cameraId} did not complete the {operationDescription} before the request timed out."),
            TimeoutException => OperationResultFactory.CreateRequestTimeout(
                title: $"{operationName} timeout",
                detail: $"Camera {cameraId} did not complete the {operationDescription} before the request timed out."),
            _ => OperationResultFactory.CreateInternalServerError(
                title: $"{operationName} failed",
                detail: $"The {operationDescription} could not be completed for camera {cameraId}.")
        };
    }

    /// <summary>
    /// Prepares a camera to accept an empty password. It writes a zero byte to the
    /// access-protection enforcement setting, writes 0x01 to the disable-password-policy setting,
    /// then reboots. It returns null only when all three steps succeed, otherwise the first error.
    /// </summary>
    private async Task<OperationResult?> HandleEmptyPasswordAsync(Guid cameraId, Guid operationId, bool? sync)
    {
        using (var cts = GetTimeoutCts(sync: sync, timeoutMilliseconds: ControllerBaseExtensions.DefaultTimeoutMs))
        {
            // Any failure here stops the sequence before the password policy or the reboot is
            // touched.
            var (_, errorResultEnforcement) = ResponseHelper.ConvertResult<EmptyResponse>(cameraId, await SendRcpCommandResultAsync(
                cameraService: _Host.CameraService,
                cameraId: cameraId,
                command: (uint)OpCode.CONF_ACCESS_PROTECTION_ENFORCEMENT_w,
                operation: (int)RcpOperation.Read,
                dataStore: new byte[1],
                cancellationToken: cts.Token).ConfigureAwait(false), _Logger, "set access password policy");
            if (errorResultEnforcement is not null)
            {
                return errorResultEnforcement;
            }
        }

        using (var cts = GetTimeoutCts(sync: sync, timeoutMilliseconds: ControllerBaseExtensions.DefaultTimeoutMs))
        {
            // Runs only after the enforcement write succeeded. Its failure likewise prevents the
            // reboot.
            var (_, errorResultDisabled) = ResponseHelper.ConvertResult<EmptyResponse>(cameraId, await SendRcpCommandResultAsync(
                cameraService: _Host.CameraService,
                cameraId: cameraId,
                command: (uint)OpCode.CONF_DISABLE_PASSWORD_POLICY_w,
                operation: (int)RcpOperation.Read,
                dataStore: new byte[] { 0x01 },
                cancellationToken: cts.Token).ConfigureAwait(false), _Logger, "set disable password policy");
            if (errorResultDisabled is not null)
            {
                return errorResultDisabled;
            }
        }

        // The reboot gets a 180000 ms (three minute) timeout instead of the default, because it
        // must wait for the camera to restart.
        using (var cts = GetTimeoutCts(sync: sync, timeoutMilliseconds: 180000))
        {
            try
            {
                var response = await _Host.CameraService.RebootAsync(cameraId: cameraId, cancellationToken: cts.Token).ConfigureAwait(false);
                // If the token fired by the time RebootAsync returned, this throws, and the catch
                // below reports a reboot timeout or cancellation instead of trusting the response.
                cts.Token.ThrowIfCancellationRequested();
                // A missing response is treated as an unconfirmed reboot and reported as 500.
                if (response is null)
                {
                    _Logger.LogError("No reboot confirmation for camera {CameraId}, operation {OperationId}", cameraId, operationId);
                    return OperationResultFactory.CreateInternalServerError(
                        title: "Camera reboot failed",
                        detail: $"No reboot confirmation was received for camera {cameraId}.");
                }
                else if (!response.IsSuccess())
                {
                    _Logger.LogWarning("Camera reboot failed for camera {CameraId}, operation {OperationId}: status {Status}", cameraId, operationId, response.Status);
                    // The unsuccessful reboot response is itself returned as the camera's result,
                    // keeping its status.
                    return response;
                }
            }
            catch (Exception exception)
            {
                // The reboot flag makes the titles read "Camera reboot cancelled", "Camera reboot
                // timeout" or "Camera reboot failed".
                return GetUserOperationError(cameraId, operationId, sync, exception, true);
            }
        }

        // A null result tells the caller it may go on to write the user with an empty password.
        return null;
    }

    /// <summary>
    /// Handles a non-empty password against the camera's policy. If the policy is already disabled,
    /// or its state converted to null, nothing changes. Otherwise a password failing the regex
    /// makes the camera's policy be disabled rather than the request rejected. Returns null on
    /// success or the first camera error.
    /// </summary>
    private async Task<OperationResult?> HandlePasswordPolicyAsync(Guid cameraId, string password, bool? sync)
    {
        using (var cts = GetTimeoutCts(sync: sync, timeoutMilliseconds: ControllerBaseExtensions.DefaultTimeoutMs))
        {
            var response = await SendRcpCommandResultAsync(
                cameraService: _Host.CameraService,
                cameraId: cameraId,
                command: (uint)OpCode.CONF_DISABLE_PASSWORD_POLICY_r,
                operation: (int)RcpOperation.Read,
                dataStore: default,
                cancellationToken: cts.Token).ConfigureAwait(false);

            var (policy, op) = ResponseHelper.ConvertResult<ConfAccessPasswordPolicyResponse>(cameraId, response, _Logger, "disable password policy");
            if (op is not null)
            {
                return op;
            }
            else if (policy is null || policy.Disabled)
            {
                // With no policy active the password is written as given, whatever its content.
                return null;
            }
        }

        // Example: "Abcdef1!" matches, so no command is sent. "abcdefgh" has no uppercase letter,
        // digit or special character, so 0x01 is written to the disable-password-policy setting.
        if (!PasswordPolicyRegex.IsMatch(password))
        {
            using (var cts = GetTimeoutCts(sync: sync, timeoutMilliseconds: ControllerBaseExtensions.DefaultTimeoutMs))
            {
                var response = await SendRcpCommandResultAsync(
                    cameraService: _Host.CameraService,
                    cameraId: cameraId,
                    command: (uint)OpCode.CONF_DISABLE_PASSWORD_POLICY_w,
                    operation: (int)RcpOperation.Read,
                    dataStore: [0x01],
                    cancellationToken: cts.Token).ConfigureAwait(false);

                var (_, op) = ResponseHelper.ConvertResult<EmptyResponse>(cameraId, response, _Logger, "set disable password policy");
                if (op is not null)
                {
                    return op;
                }
            }
        }

        // Null lets the caller proceed to ApplyUserSettingsAsync.
        return null;
    }

    /// <summary>
    /// Writes one user's settings to the camera and, on success, updates the credentials the host
    /// keeps for that camera. It returns the camera error or a bare result carrying the caller's
    /// success status code.
    /// </summary>
    private async Task<OperationResult?> ApplyUserSettingsAsync(Guid cameraId, string userName, string password, ConfAdvUserSettingsResponse.UserGroupEnum userGroup, ConfAdvUserSettingsResponse.UserTypeEnum userType, bool? sync, System.Net.HttpStatusCode successStatusCode)
    {
        using var cts = GetTimeoutCts(sync: sync, timeoutMilliseconds: ControllerBaseExtensions.DefaultTimeoutMs);
        // Serialized with ToBytes as the payload of the write command.
        var request = new ConfAdvUserSettingsRequest(userName, password, userGroup, userType);
        var response = await SendRcpCommandResultAsync(
            cameraService: _Host.CameraService,
            cameraId: cameraId,
            command: (uint)OpCode.CONF_ADV_USER_SETTINGS_w,
            operation: (int)RcpOperation.Write,
            dataStore: request.ToBytes(),
            cancellationToken: cts.Token).ConfigureAwait(false);

        // A write failure returns here, before the host credentials are touched, so host and
        // camera stay consistent.
        var (_, operationResult) = ResponseHelper.ConvertResult<EmptyResponse>(cameraId, response, _Logger, "apply user settings");

        if (operationResult is not null)
        {
            return operationResult;
        }

        // Only Administrator users are registered with the administrative flag set; operator and
        // viewer credentials are stored with it cleared.
        await _Host.AccessManagementService.UpdateCameraCredentialsAsync(cameraId, userName, password, userGroup == ConfAdvUserSettingsResponse.UserGroupEnum.Administrator).ConfigureAwait(false);

        // The caller chooses the status: 201 for create, 200 for update or 204 for delete.
        return OperationResultFactory.Create((int)successStatusCode);
    }
}
