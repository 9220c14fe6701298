/*
 * System.Net supplies the HttpStatusCode that Status returns alongside the Response string.
 */
using System.Net;

/// <summary>
/// Server operation
/// </summary>
public interface TFServerOp
{
    void Execute();
    bool Completed();
    HttpStatusCode Status();
    string Response();
    bool Succeeded();
    bool ShouldAutoRetry();
    void SetBlocking();
    void SetNotCompleted();
}
