namespace Seltefen.Api;

/// <summary>
/// An error reply from the backend: ErrorCode is the machine-readable code (limit_exceeded,
/// subscription_not_found, …) and Message the server's text.
/// </summary>
public sealed class ApiException : Exception
{
    public string ErrorCode { get; }

    public ApiException(string errorCode, string message) : base(message) => ErrorCode = errorCode;
}
