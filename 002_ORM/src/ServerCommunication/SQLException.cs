/*
 * Serializable custom exception whose constructors only forward to Exception; the protected one
 * rebuilds an instance from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace PELRARA
{
    [Serializable]
    class SQLException : Exception
    {
        public SQLException()
        {
        }

        public SQLException(string message) : base(message)
        {
        }

        public SQLException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected SQLException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
