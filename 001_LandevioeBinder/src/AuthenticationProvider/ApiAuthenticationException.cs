/*
 * Represents authentication failures as an ApplicationException that carries an error code, so
 * callers can tell missing connection arguments apart from an unconfirmed user. Constructors
 * without a code parameter set NoError. Only the two overloads that take an
 * ApiAuthenticationErrorCode set any other value.
 */
using System;

namespace Landevio.eBinder.AuthenticationProvider
{
    public class ApiAuthenticationException : ApplicationException
    {
        /// <summary>
        /// The numbers are set explicitly, so each code keeps its value if members are reordered or
        /// added.
        /// </summary>
        public enum ApiAuthenticationErrorCode
        {
            NoError = 0,
            InvalidConnectionArguments = 1,
            UserIsNotConfirmed = 2,
        }

        public ApiAuthenticationErrorCode ErrorCode { get; set; }

        public ApiAuthenticationException()
            : base()
        {
            ErrorCode = ApiAuthenticationErrorCode.NoError;
        }

        public ApiAuthenticationException(string message)
            : base(message)
        {
            ErrorCode = ApiAuthenticationErrorCode.NoError;
        }

        public ApiAuthenticationException(string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = ApiAuthenticationErrorCode.NoError;
        }

        /// <summary>
        /// ErrorCode is not read from the serialized data here, so after deserialization it is
        /// NoError.
        /// </summary>
        public ApiAuthenticationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            ErrorCode = ApiAuthenticationErrorCode.NoError;
        }

        public ApiAuthenticationException(string message, ApiAuthenticationErrorCode errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public ApiAuthenticationException(string message, Exception innerException, ApiAuthenticationErrorCode errorCode)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }
    }
}
