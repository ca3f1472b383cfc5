/*
 * Carries the outcome of an API call as separate success and error flags, plus the message and
 * window caption to show on error.
 */
namespace BrateLin.Support
{
    public class APIResult
    {
        /// <summary>
        /// Both flags are stored as given, and nothing keeps them mutually exclusive.
        /// </summary>
        public APIResult(bool isSuccess, bool isError, string errorMessage, string errorHead)
        {
            IsSuccess = isSuccess;
            IsError = isError;
            errorMsg = errorMessage;
            this.errorHead = errorHead;
        }

        public bool IsSuccess { get; set; }
        public bool IsError { get; set; }
        public string errorMsg { get; set; } //сообщение, отображаемое при ошибке
        public string errorHead { get; set; } //заголовк виндоус формы
    }
}
