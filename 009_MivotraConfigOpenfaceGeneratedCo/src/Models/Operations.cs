// Written for the build: the Openface operation models (results of device operations, problems).
using System;
using Microsoft.AspNetCore.Mvc;

namespace Mivotra.Config.Openface.Generated.Models
{
    /// <summary>The result of one operation on one camera: an HTTP status, the content type and the body.</summary>
    public class OperationResult
    {
        public int Status { get; set; }
        public string ContentType { get; set; }
        public object Body { get; set; }

        public override string ToString() => $"{Status} {ContentType} {Body}";
    }

    /// <summary>Answer of an operation that runs on; its results come as events.</summary>
    public class OperationAccepted
    {
        public Guid OperationId { get; set; }
    }

    /// <summary>The problem details the API returns.</summary>
    public class ApiProblemDetails : ProblemDetails
    {
    }

    /// <summary>Result of an image operation.</summary>
    public class ImageOperationResult : OperationResult
    {
    }

    /// <summary>Result of a camera operation.</summary>
    public class CameraOperationResult : OperationResult
    {
    }

    /// <summary>Result of an RCP operation.</summary>
    public class RcpOperationResult : OperationResult
    {
    }

    /// <summary>Result of a network operation.</summary>
    public class NetworkOperationResult : OperationResult
    {
    }

    /// <summary>What a failed operation concerns.</summary>
    public enum ErrorSubject
    {
        Camera,
        RemoteProcedureCall,
        Network,
        Service
    }
}
