/*
 * Response shapes returning a single string each: an s3key when a multipart upload begins, or a
 * URL.
 */
namespace Libms2.Model
{
    public class BeginMultipartUploadResponse
    {
        public string s3key { set; get; }
    }

    public class PrepareOneOfMultipartUploadResponse
    {
        public string url { set; get; }
    }

    public class GetTokenResponse
    {
        public string url { set; get; }
    }
}
