/*
 * Builds OperationResult values, the status, content-type and body envelope the host returns, for
 * both success payloads and problem responses. Every helper funnels into Create, so each thin
 * wrapper only chooses a fixed status code and media type. The problem variants first build the
 * body through ProblemDetailsFactory and then wrap it with the problem+json media type. Passing an
 * HttpContext lets that factory fill Instance and a traceId extension; leaving it out omits both.
 */
using System;
using Mivotra.Config.Openface.Generated.Models;
using Microsoft.AspNetCore.Http;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

public static class OperationResultFactory
{
    public static OperationResult Create(int status, string? contentType = null, object? body = null)
    {
        var result = new OperationResult
        {
            Status = status
        };
        // Null arguments are skipped rather than assigned, so the result keeps whatever default
        // OperationResult gives ContentType and Body; CreateNoContent relies on this to send a
        // bare 204.
        if (contentType is not null)
        {
            result.ContentType = contentType;
        }
        if (body is not null)
        {
            result.Body = body;
        }
        return result;
    }

    public static OperationResult CreateOk(string? contentType = null, object? body = null)
    {
        return Create(200, contentType, body);
    }

    public static OperationResult CreateJson(object value)
    {
        return CreateOk("application/json", value);
    }

    /// <summary>
    /// The bytes are labelled image/jpeg without being inspected, so callers must pass JPEG data.
    /// </summary>
    public static OperationResult CreateImage(byte[] image)
    {
        return CreateOk("image/jpeg", image);
    }

    public static OperationResult CreateOctetStream(byte[] data)
    {
        return CreateOk("application/octet-stream", data);
    }
    public static OperationResult CreateNoContent()
    {
        return Create(204);
    }

    public static OperationResult CreateProblemDetails(int statusCode, string title, string? detail = null, HttpContext? context = null)
    {
        var problem = ProblemDetailsFactory.Create(statusCode, title, detail, context);
        return Create(statusCode, "application/problem+json", problem);
    }

    public static OperationResult CreateProblemDetails(Exception exception, HttpContext? context = null)
    {
        var problem = ProblemDetailsFactory.Create(exception, context);
        // The status follows the exception mapping in ProblemDetailsFactory: a
        // CameraNotFoundException yields 404 and anything unrecognised yields 500. The 500
        // fallback here only applies if that mapping leaves Status unset.
        return Create(problem.Status ?? 500, "application/problem+json", problem);
    }

    public static OperationResult CreateBadRequest(string title, string? detail = null, HttpContext? context = null)
    {
        return CreateProblemDetails(400, title, detail, context);
    }

    public static OperationResult CreateNotFound(string title, string? detail = null, HttpContext? context = null)
    {
        return CreateProblemDetails(404, title, detail, context);
    }

    public static OperationResult CreateCameraNotFound(Guid cameraId, string? detail = null, HttpContext? context = null)
    {
        return CreateNotFound($"Camera with id {cameraId} was not found", detail, context);
    }

    public static OperationResult CreateNotAllowed(string title, string? detail = null, HttpContext? context = null)
    {
        return CreateProblemDetails(405, title, detail, context);
    }

    public static OperationResult CreateRequestTimeout(string title, string? detail = null, HttpContext? context = null)
    {
        return CreateProblemDetails(408, title, detail, context);
    }

    public static OperationResult CreateConflict(string title, string? detail = null, HttpContext? context = null)
    {
        return CreateProblemDetails(409, title, detail, context);
    }

    public static OperationResult CreateUnprocessableEntity(string title, string? detail = null, HttpContext? context = null)
    {
        return CreateProblemDetails(422, title, detail, context);
    }

    public static OperationResult CreateLocked(string title, string? detail = null, HttpContext? context = null)
    {
        return CreateProblemDetails(423, title, detail, context);
    }

    public static OperationResult CreateInternalServerError(string title, string? detail = null, HttpContext? context = null)
    {
        return CreateProblemDetails(500, title, detail, context);
    }

    public static OperationResult Rcp(byte[] payload)
    {
        return CreateOctetStream(payload);
    }

    /// <summary>
    /// Reports a camera-side failure as a 503 problem+json response. It attaches the camera id,
    /// error class, error code and the subject's enum name as extension members, which
    /// ProblemDetailsWithExtensions serialises alongside the standard fields. No HttpContext is
    /// passed, so no Instance or traceId is set.
    /// </summary>
    public static OperationResult CameraError(Guid cameraId, int errorClass, int errorCode, ErrorSubject subject, string message)
    {
        var problem = ProblemDetailsFactory.Create(503, $"Camera {cameraId} error", message);
        problem.Extensions["cameraId"] = cameraId;
        problem.Extensions["errorClass"] = errorClass;
        problem.Extensions["errorCode"] = errorCode;
        problem.Extensions["errorSubject"] = subject.ToString();
        return Create(503, "application/problem+json", problem);
    }
}
