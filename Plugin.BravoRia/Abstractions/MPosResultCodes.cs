/*
 * Holds the library's result numbers in MPosResultCodes and gives them again under other names in
 * four smaller sets, so code written against any of those names compares the same values. MPOS_OK
 * is 0 and every failure is 1000 or above, so a test for != MPOS_OK also catches MPOS_ALREADY_OPEN
 * (1).
 */
namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// The results of the library. The other result names below refer to these numbers.
    /// </summary>
    public static class MPosResultCodes
    {
        public const int MPOS_OK = 0;
        /// <summary>openService on a printer that is already open.</summary>
        public const int MPOS_ALREADY_OPEN = 1;
        /// <summary>A failed write or a connection error.</summary>
        public const int MPOS_FAIL_ERROR_FAILURE = 1000;
        public const int MPOS_FAIL_NO_OPEN = 1002;
        public const int MPOS_FAIL_INVALID_PARAMETER = 1004;
        /// <summary>
        /// 1010, a different number from MPOS_ALREADY_OPEN (1), so a caller checking for an open
        /// printer has to compare with the one that the call in question returns.
        /// </summary>
        public const int MPOS_FAIL_OPENED = 1010;
        /// <summary>No printer found or answering.</summary>
        public const int MPOS_FAIL_NOT_FOUND = 5000;
    }

    public static class MPosResult
    {
        public const int MPOS_SUCCESS = MPosResultCodes.MPOS_OK;
        /// <summary>
        /// MPOS_FAIL_WRITE and MPOS_FAIL_UNKNOWN are both 1000, so a caller can't tell them apart
        /// by value.
        /// </summary>
        public const int MPOS_FAIL_WRITE = MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
        public const int MPOS_FAIL_UNKNOWN = MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
        public const int MPOS_FAIL_INVALID_PARAMETER = MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
        /// <summary>
        /// Same value as MPOS_FAIL_INVALID_PARAMETER: both are 1004.
        /// </summary>
        public const int MPOS_FAIL_PARAM = MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
        public const int MPOS_FAIL_OPENED = MPosResultCodes.MPOS_FAIL_OPENED;
    }

    public static class MposErrors
    {
        public const int MPOS_SUCCESS = MPosResultCodes.MPOS_OK;
        public const int MPOS_FAIL_WRITE = MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
        public const int MPOS_FAIL_INVALID_PARAMETER = MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
        public const int MPOS_FAIL_OPENED = MPosResultCodes.MPOS_FAIL_OPENED;
    }

    public static class MPosIntReturnCode
    {
        public const int MPOS_SUCCESS = MPosResultCodes.MPOS_OK;
        public const int MPOS_FAIL_INVALID_PARAMETER = MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
        public const int MPOS_FAIL_OPENED = MPosResultCodes.MPOS_FAIL_OPENED;
    }

    /// <summary>
    /// An enum, unlike the other sets, so its members need a cast to compare with the int results;
    /// MPOS_FAIL_NO_REPLY is 1000, the same number as a failed write.
    /// </summary>
    public enum DeviceResultCodeStatus
    {
        MPOS_SUCCESS = MPosResultCodes.MPOS_OK,
        MPOS_FAIL_NO_REPLY = MPosResultCodes.MPOS_FAIL_ERROR_FAILURE,
        MPOS_FAIL_NO_OPEN = MPosResultCodes.MPOS_FAIL_NO_OPEN,
        MPOS_FAIL_PARAMETER = MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER,
    }
}
