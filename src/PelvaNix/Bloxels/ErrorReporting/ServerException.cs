/*
 * Wraps a ServerError in an exception: the error's ToString text becomes the exception message,
 * the error stays available through the public error field, and ToString puts "ServerException: "
 * in front of it.
 */
using System;
using PelvaNix.Bloxels.EduWebservice;

namespace PelvaNix.Bloxels.ErrorReporting
{
    public class ServerException : Exception
    {
        public ServerError error;

        public ServerException(ServerError error) : base(error.ToString())
        {
            this.error = error;
        }

        public ServerException(ServerError error, Exception inner) : base(error.ToString(), inner)
        {
            this.error = error;
        }

        public override string ToString()
        {
            return "ServerException: " + error.ToString();
        }
    }
}
