/*
 * Names the outcomes an upload can end with, from success through limits, service errors and
 * cancellation.
 */
namespace AlnoZa.Utils
{
    public class WebRelatedTypes
    {
        public enum UploadResult
        {
            Ok,
            FileSizeOrDurationLimitExceeded,
            FacebookWebException,
            FacebookException,
            UploadCanceled,
            NotAuthenticated,
            UnknownError
        }
    }
}
