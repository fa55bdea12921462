/*
 * Exception that carries an error returned by the server. The error fields are the text in message
 * and an ErrorDetails with the HTTP status code and a type string. The constants are the known
 * type strings to compare with error.type.
 */
using System;

namespace PelvaNix.Bloxels.EduWebservice {
    
    [Serializable]
    public sealed class ServerError : Exception {

        public const string SERVER_FAILURE = "ServerFailure";
        public const string NETWORK_UNREACHABLE = "NetworkUnreachable";
        public const string VALIDATION = "ValidationError";
        public const string DUPLICATE = "DuplicateEntryError";
        public const string MULTIPLE = "ErrorGroup";
        public const string ILLEGAL_OP = "IllegalOperationError";
        public const string MISSING_FIELD = "MissingFieldError";
        public const string NOT_FOUND = "NotFoundError";
        public const string ACCOUNT_LOCKED = "AccountLockedError";
        public const string ACCOUNT_OUT_OF_DATE = "AccountOutOfDateError";
        public const string ACCOUNT_ACTIVE = "AccountActiveError";
        public const string NOT_AUTHENTICATED = "AuthenticationError";
        public const string NOT_AUTHORIZED = "AuthorizationError";
        public const string VERSION_CONFLICT = "SyncError";
        public const string PAYLOAD_TOO_LARGE = "PayloadTooLargeError";
        public const string FIREWALL = "FirewallError";

        /// <summary>
        /// Variant of the authentication type string.
        /// </summary>
        public const string INVALID_GUEST = "AuthenticationErrorGuest";

        /// <summary>
        /// The server's own text is kept here; Exception.Message is always the fixed text set by
        /// the constructor.
        /// </summary>
        public string message;
        public ErrorDetails error;

        public override string ToString() {
            // Reads error directly, so error must be set before this is called.
            return string.Format("Server Error HTTP {0} - {1} Message: {2}", error.httpStatusCode, error.type, message);
        }

        public ServerError() : base("Server Error") { }

        [Serializable]
        public class ErrorDetails {
            public int httpStatusCode;
            public string type;
        }

    }

}
