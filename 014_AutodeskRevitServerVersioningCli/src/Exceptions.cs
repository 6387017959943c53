/*
 * Helpers that build exception objects without throwing them, so callers write throw
 * Exceptions.X(...). For the argument variants, the method name goes into the message and the
 * argument name into ParamName.
 */
using System;
using Autodesk.Dorvanex.Http;
using System.Net;

namespace Autodesk.RevitServer.Versioning.Client {
    internal static class Exceptions {
        public static Exception InvalidOperation( string msg ) {
            return new InvalidOperationException( msg );
        }

        public static Exception Argument( string methodName, string argName ) {
            return new ArgumentException( "Invalid argument in method " + methodName, argName );
        }

        /// <summary>
        /// ArgumentNullException takes the parameter name first, which is the reverse of
        /// ArgumentException's order above.
        /// </summary>
        public static Exception ArgumentNull( string methodName, string argName ) {
            return new ArgumentNullException( argName, "Null argument in method " + methodName );
        }
		
        public static Exception HttpRequestStatus( HttpStatusCode statusCode ) {
            return ( new HttpRequestStatusException( statusCode ) );
        }
    }
}
