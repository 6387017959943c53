/*
 * Argument checks that throw as soon as a value is rejected and otherwise return without effect.
 * The service clients call them before sending any request.
 */
using System;
using Autodesk.RevitServer.Management.Client.ObjectModel;

namespace Autodesk.RevitServer.Management.Client;

internal static class Guard
{
    public static void IsNull(object value, string argumentName)
    {
        if (value is null)
        {
            throw new ArgumentNullException(argumentName);
        }
    }

    /// <summary>
    /// Null gives ArgumentNullException. Empty or whitespace-only text gives ArgumentException, and
    /// argumentName becomes that exception's message, not its parameter name.
    /// </summary>
    public static void IsNullOrWhiteSpace(string value, string argumentName)
    {
        IsNull(value, argumentName);
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException(argumentName);
        }
    }

    public static void IsEmptyGuid(Guid value, string argumentName)
    {
        if (value == Guid.Empty)
        {
            throw new ArgumentException(argumentName);
        }
    }

    /// <summary>
    /// Null is checked before Length is read, so a null array raises ArgumentNullException and not
    /// NullReferenceException.
    /// </summary>
    public static void IsEmptySet(object[] set, string argumentName)
    {
        IsNull(set, argumentName);

        if (set.Length == 0)
        {
            throw new ArgumentException(argumentName);
        }
    }

    /// <summary>
    /// Throws when value is true, with argumentName as the message.
    /// ManagementClientFactory.Configure passes its configured flag here, so a second Configure
    /// call fails.
    /// </summary>
    public static void IsTrue(bool value, string argumentName)
    {

        if (value)
        {
            throw new InvalidOperationException(argumentName);
        }
    }

    public static void IsVersionUndefined(ProjectVersion v, string argumentName)
    {
        // Only the Undefined value is rejected; every other ProjectVersion passes.
        if (v == ProjectVersion.Undefined)
        {
            throw new ArgumentException(argumentName);
        }
    }
}
