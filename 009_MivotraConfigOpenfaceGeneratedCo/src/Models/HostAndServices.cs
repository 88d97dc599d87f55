// Written for the build: the Openface host, service and user models.
namespace Mivotra.Config.Openface.Generated.Models
{
    /// <summary>Information about the host program.</summary>
    public class HostInfo
    {
    }

    /// <summary>A navigation request to the host program.</summary>
    public class HostActionsNavigation
    {
        public string Target { get; set; }
    }

    /// <summary>The result of a host action.</summary>
    public class HostActionsResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    /// <summary>Stage of an external service.</summary>
    public enum Stage
    {
        Prod,
        Qa,
        Dev
    }

    /// <summary>An external service reachable through the host.</summary>
    public class Service
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Stage Stage { get; set; }
        public string Target { get; set; }
    }

    public enum UserGroup
    {
        Administrator,
        Operator,
        Viewer
    }

    public enum UserType
    {
        Password,
        Remote,
        Unknown
    }

    /// <summary>A user account of a camera.</summary>
    public class User
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public UserGroup UserGroup { get; set; }
        public UserType UserType { get; set; }
    }

    /// <summary>Rules for user names and passwords of a camera.</summary>
    public class UsersOptions
    {
        public bool InitialPasswordMode { get; set; }
        public int MinUsernameLength { get; set; }
        public int MaxUsernameLength { get; set; }
        public int MinPasswordLength { get; set; }
        public int MaxPasswordLength { get; set; }
        public string PasswordPolicy { get; set; }
    }
}
