/*
 * Turns per-camera OperationResults into parsed Kaitai structures or error results, and adds 500
 * errors for cameras that never answered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Trs.WebApp.Host.Extensions;
using Mivotra.Config.Openface.Generated.Models;
using Kaitai;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

internal class ResponseHelper
{

    /// <summary>
    /// Duplicate ids are collapsed first so ToDictionary cannot throw on them. Only ids absent from
    /// results get a 500 "No Response" problem; ids that already have a result are not included.
    /// </summary>
    internal static IDictionary<Guid, OperationResult> GetErrorsForMissingResults(IEnumerable<Guid> cameraIds, IDictionary<Guid, OperationResult> results)
    {
        return cameraIds
            .Distinct()
            .Where(cameraId => !results.ContainsKey(cameraId))
            .Select(id => (id,
                OperationResultFactory.CreateInternalServerError(
                    "No Response",
                    $"No response received for camera {id}")))
            .ToDictionary(x => x.id, x => x.Item2);
    }

    internal static (T? Value, OperationResult? Error) ConvertResult<T>(Guid cameraId, OperationResult response, ILogger logger, string operationName) where T : KaitaiStruct
    {
        // A failed response is passed through unchanged, so the caller sees the camera's original
        // status and body instead of a parse error.
        if (!response.IsSuccess())
        {
            logger.LogDebug("Failed to retrieve {OperationName} for camera {CameraId}", operationName, cameraId);
            // Pass through the original error response
            return (null, response);
        }

        try
        {
            using var stream = response.ToKaitaiStream();
            // Use reflection to create T from the stream and any required additional parameters
            var constructor = typeof(T).GetConstructor([typeof(KaitaiStream), typeof(KaitaiStruct)]);
            if (constructor == null)
            {
                logger.LogWarning("Type {TypeName} does not have a constructor that accepts the required parameter for {OperationName} for camera {CameraId}", typeof(T).Name, operationName, cameraId);
                var errorResponse = OperationResultFactory.CreateInternalServerError("Parse Error", $"Type {typeof(T).Name} does not have a constructor that accepts the required parameter for {operationName} for camera {cameraId}");
                return (null, errorResponse);
            }
            var result = (T)constructor.Invoke([stream, null]);
            return (result, null);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to parse {OperationName} for camera {CameraId}: Status {Status}", operationName, cameraId, response.Status);
            var errorResponse = OperationResultFactory.CreateInternalServerError("Parse Error", $"Failed to parse {operationName} for camera {cameraId}.");
            return (null, errorResponse);
        }
    }

}
