/*
 * Static precondition checks that throw at once when a value fails and return nothing when it
 * passes. The given name becomes ParamName, or the message for IsTrue.
 */
using System;
using Autodesk.Dorvanex.Http;
using Autodesk.RevitServer.Versioning.Client.ObjectModel;
using Unity;
using Microsoft.Practices.Unity.Configuration;

namespace Autodesk.RevitServer.Versioning.Client {
    internal class Guard {
        public static void IsNull( object value, string argumentName ) {
            if ( value == null ) {
                throw new ArgumentNullException( argumentName );
            }
        }

        public static void IsNullOrWhiteSpace( string value, string argumentName ) {
            // Checking for null first makes a null string raise ArgumentNullException, while an
            // empty or whitespace value such as "  " raises ArgumentException.
            IsNull( value, argumentName );
            if ( String.IsNullOrWhiteSpace( value ) ) {
                throw new ArgumentException( argumentName );
            }
        }

        public static void IsEmptyGuid( Guid value, string argumentName ) {
            if ( value == Guid.Empty ) {
                throw new ArgumentException( argumentName );
            }
        }

        public static void IsEmptySet( object[] set, string argumentName ) {
            IsNull( set, argumentName );
            if ( set.Length == 0 ) {
                throw new ArgumentException( argumentName );
            }
        }

        public static void IsTrue( bool value, string argumentName ) {
            // Throws when the flag is true. VersioningClientFactory passes its configured flag
            // here so that a second setup is refused.
            if ( value ) {
                throw new InvalidOperationException( argumentName );
            }
        }
    }
}
