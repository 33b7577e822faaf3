/*
 * Defines the error codes and two ways to carry them. ELDANORExceptionThrowable is a serializable
 * plain record of a code, a message and an inner-error text. ELDANORException is a thrown
 * exception that keeps its own copy of the message and the inner exception, alongside an optional
 * code. When a constructor gets only a code, GenerateExceptionMessage supplies the message.
 */
using System;

namespace ELDANOR
{
    /// <summary>
    /// Every member has an explicit number from 0 to 74, so adding a member does not shift the
    /// others. A new code takes the next free value at the end.
    /// </summary>
    public enum ELDANORExceptionCode
    {
        Success = 0,
        UserNotFound = 1,
        GroupNotFound = 2,
        SiteNotFound = 3,
        ThresholdExceeded = 4,
        AccessDenied = 5,
        MailboxSizeExceeded = 6,
        NotFound = 7,
        AllreadyExists = 8,
        VersionNotSupported = 9,
        WrongUsernameorPassword = 10,
        WrongOldPassword = 11,
        WrongPassword = 12,
        PasswordsDoNotMatch = 13,
        PasswordDoesNotMeetRules = 14,
        LicenseExpiration = 15,
        LicenseExpired = 16,
        PathNotFound = 17,
        BadRequest = 18,
        FileNotFound = 19,
        FolderNotFound = 20,
        NoteBookNotFound = 21,
        PermissionNotFound = 22,
        NotUpdated = 23,
        ChangePasswordAtNextlogon = 24,
        UnexpectedError = 25,
        ServerError = 26,
        InvalidInput = 27,
        InvalidLicense = 28,
        SqlNoDataFound = 29,
        SqlError = 30,
        Unauthorized = 31,
        Forbidden = 32,
        Timeout = 33,
        NoNetworkAvailable = 34,
        NoInput = 35,
        SuccessCreated = 36,
        SuccessDelete = 37,
        UserNotFoundInEldanor = 38,
        UserDisabled = 39,
        UserIsLocked = 40,
        UserHasRemainingTimetable = 41,
        TemplateNotFound = 42,
        ServiceUserNotFound = 43,
        NotSet = 44,
        NoOwner = 45,
        TeamNotAdded = 46,
        InvalidPhoneNR = 47,
        InvalidEmail = 48,
        SSLCertificateError = 49,
        NotAllowed = 50,
        InvalidUser = 51,
        Encrypt = 52,
        Decrypt = 53,
        ConnectionFailure = 54,
        Blocked = 55,
        Retry = 56,
        PasswordExpired = 57,
        NotSupported = 58,
        MaximumAllowed = 59,
        ServiceUnavailable = 60,
        Cancelled = 61,
        Aborted = 62,
        LicenseKeyNotFound = 63,
        ExternalSystemCallFailed = 64,
        ExternalSystemParkingLicenseAlreadyUsed = 65,
        ExternalSystemParkingLicenseNotFound = 66,
        LicensePlateNotValid = 67,
        ApcoaDublicatePlateNumberOrEMailAdressess = 68,
        InternalDataError_Input_Is_Null_Or_Empty = 69,
        ObjectNotFound_SliID_Not_Found = 70,
        coarseModelErr = 71,
        BaseConfigHasNoIntegratedRecord = 72,
        ELDANOR_ActiveDirectory = 73,
        ELDANOR_DataHandler = 74
    }

    /// <summary>
    /// InnerException is a string here, not an Exception, so only text travels with this record.
    /// </summary>
    [Serializable]
    public class ELDANORExceptionThrowable

    {
        public ELDANORExceptionCode ExceptionCode { get; set; }
        public string Message { get; set; }
        public string InnerException { get; set; }

        public ELDANORExceptionThrowable(ELDANORExceptionCode exceptionCode,
            string message = null, string innerException = null)
        {
            ExceptionCode = exceptionCode;
            Message = message;
            InnerException = innerException;
        }
    }

    [Serializable]
    public class ELDANORException : Exception
    {
        /// <summary>
        /// err_msg backs the overridden Message. The parameterless constructor leaves it null, so
        /// Message then returns null instead of the base class's default text.
        /// </summary>
        private readonly string err_msg;
        private readonly Exception innerException;
        /// <summary>
        /// ExceptionCode stays at Success (0) when a constructor that takes no code is used.
        /// </summary>
        public ELDANORExceptionCode ExceptionCode { get; set; }

        public override string Message
        {
            get { return err_msg; }
        }

        /// <summary>
        /// This property hides Exception.InnerException rather than overriding it. A caller holding
        /// an Exception-typed reference reaches the base property instead, which gets the same
        /// object because every constructor that takes one also passes it to base.
        /// </summary>
        public Exception InnerException
        {
            get { return innerException; }
        }

        public ELDANORException()
            : base()
        {

        }

        public ELDANORException(string message)
            : base(message)
        {
            err_msg = message;
        }

        public ELDANORException(string message, Exception innerException)
            : base(message, innerException)
        {
            err_msg = message;
            this.innerException = innerException;
        }

        /// <summary>
        /// The parameter names shadow the properties, so "this." is needed to assign the
        /// ExceptionCode property. Message and err_msg both get the parameter value.
        /// </summary>
        public ELDANORException(string Message, Exception innerException, ELDANORExceptionCode ExceptionCode)
            : base(Message, innerException)
        {
            this.ExceptionCode = ExceptionCode;
            err_msg = Message;
            this.innerException = innerException;
        }
        public ELDANORException(string Message, ELDANORExceptionCode ExceptionCode)
            : base(Message)
        {
            this.ExceptionCode = ExceptionCode;
            err_msg = Message;
        }
        /// <summary>
        /// GenerateExceptionMessage runs twice, once for base and once for err_msg. Both calls
        /// return the same text because it depends only on the code, e.g. UserNotFound gives
        /// Message "User not found".
        /// </summary>
        public ELDANORException(ELDANORExceptionCode ExceptionCode)
            : base(GenerateExceptionMessage(ExceptionCode))
        {
            this.ExceptionCode = ExceptionCode;
            err_msg = GenerateExceptionMessage(ExceptionCode);
        }

        public ELDANORException(ELDANORExceptionCode ExceptionCode, Exception innerException)
            : base(GenerateExceptionMessage(ExceptionCode), innerException)
        {
            this.ExceptionCode = ExceptionCode;
            err_msg = GenerateExceptionMessage(ExceptionCode);
            this.innerException = innerException;
        }


        /// <summary>
        /// Eleven codes map to fixed English sentences. Every other code, including Success, falls
        /// to default and returns its member name, so InvalidEmail yields "InvalidEmail". A number
        /// with no enum member yields its digits as text.
        /// </summary>
        private static string GenerateExceptionMessage(ELDANORExceptionCode ExceptionCode)
        {
            switch (ExceptionCode)
            {
                case ELDANORExceptionCode.UserNotFound:
                    return "User not found";
                case ELDANORExceptionCode.GroupNotFound:
                    return "Group not found";
                case ELDANORExceptionCode.NotFound:
                    return "Object not found";
                case ELDANORExceptionCode.SiteNotFound:
                    return "Site not found";
                case ELDANORExceptionCode.AccessDenied:
                    return "Access denied";
                case ELDANORExceptionCode.FolderNotFound:
                    return "Folder not found";
                case ELDANORExceptionCode.FileNotFound:
                    return "File not found";
                case ELDANORExceptionCode.ThresholdExceeded:
                    return "Threshold exceeded";
                case ELDANORExceptionCode.WrongOldPassword:
                    return "The old password is incorrect";
                case ELDANORExceptionCode.PermissionNotFound:
                    return "Permission not found";
                case ELDANORExceptionCode.NotUpdated:
                    return "Record was not updated";
                default:
                    return ExceptionCode.ToString();
            }
        }
    }


}
