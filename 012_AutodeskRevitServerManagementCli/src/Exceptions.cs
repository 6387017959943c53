/*
 * Factory methods that build the client's standard exceptions and return them without throwing, so
 * each caller must write throw itself.
 */
using System;
using System.Net;
using Autodesk.Dorvanex.Http;

namespace Autodesk.RevitServer.Management.Client;

internal static class Exceptions
{
    public static Exception InvalidOperation(string msg)
    {
        return new InvalidOperationException(msg);
    }
    /// <summary>
    /// The method name goes into the message and argName becomes the parameter name. ArgumentNull
    /// below passes the two in the opposite order because ArgumentNullException's constructor takes
    /// the parameter name first.
    /// </summary>
    public static Exception Argument(string methodName, string argName)
    {
        return new ArgumentException("Invalid argument in method " + methodName, argName);
    }

    public static Exception ArgumentNull(string methodName, string argName)
    {
        return new ArgumentNullException(argName, "Null argument in method " + methodName);
    }

    public static Exception HttpRequestStatus(HttpStatusCode statusCode)
    {
        return new HttpRequestStatusException(statusCode);
    }
}
