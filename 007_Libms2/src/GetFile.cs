using Newtonsoft.Json.Linq;

namespace Libms2
{
    /// <summary>
    /// ファイル情報のリクエスト
    /// </summary>
    public class GetFileRequest
    {
        /// <summary>
        /// ファイルのID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// ファイルかディレクトリか
        /// </summary>
        public bool IsFolder { get; set; }
        /// <summary>
        /// 項目
        /// </summary>
        public string Fields { get; set; }
        /// <summary>
        /// オプション情報
        /// </summary>
        public string FieldsOptions { get; set; }

        /// <summary>
        /// ファイルのID
        /// </summary>
        public GetFileRequest WithId(string Id)
        {
            // Each With method only assigns one property and returns this instance, so calls chain
            // and the last call wins.
            this.Id = Id;
            return this;
        }
        /// <summary>
        /// ファイルかディレクトリか
        /// </summary>
        public GetFileRequest WithIsFolder(bool IsFolder)
        {
            // IsFolder defaults to false, so a request built without this call is for a file.
            this.IsFolder = IsFolder;
            return this;
        }

        /// <summary>
        /// 取得する情報を指定
        /// </summary>
        public GetFileRequest WithFields(string fields)
        {
            // Fields and FieldsOptions stay null unless set. Both are stored as given, with no
            // checking of their contents.
            Fields = fields;
            return this;
        }

        /// <summary>
        /// information_log の options 情報
        /// </summary>
        public GetFileRequest WithFieldsOptions(string fieldsOptions)
        {
            FieldsOptions = fieldsOptions;
            return this;
        }
    }

    /// <summary>
    /// ファイル情報のレスポンス
    /// </summary>
    public class GetFileResponse : JsonResponse
    {

    }
}
