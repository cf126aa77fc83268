namespace Mivoto {
    /// <summary>
    /// Strongly typed access to the "Mivoto.strings" resources: the texts the forms, notices and error messages show.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class strings {
        private static global::System.Resources.ResourceManager resourceMan;
        internal strings() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Mivoto.strings", typeof(strings).Assembly);
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture { get; set; }
        internal static string AddrbookQueryFailed => ResourceManager.GetString("AddrbookQueryFailed", Culture);
        internal static string BlockStorageNotSupportedException => ResourceManager.GetString("BlockStorageNotSupportedException", Culture);
        internal static string Cancel => ResourceManager.GetString("Cancel", Culture);
        internal static string CannotLoginWithOverlappedEmailException => ResourceManager.GetString("CannotLoginWithOverlappedEmailException", Culture);
        internal static string CatAddr => ResourceManager.GetString("CatAddr", Culture);
        internal static string CatGroup => ResourceManager.GetString("CatGroup", Culture);
        internal static string CatUser => ResourceManager.GetString("CatUser", Culture);
        internal static string Close => ResourceManager.GetString("Close", Culture);
        internal static string ConfirmDeleteTag => ResourceManager.GetString("ConfirmDeleteTag", Culture);
        internal static string ConnectedTo => ResourceManager.GetString("ConnectedTo", Culture);
        internal static string DirectFileDelivery => ResourceManager.GetString("DirectFileDelivery", Culture);
        internal static string Enter9DigitsOrLess => ResourceManager.GetString("Enter9DigitsOrLess", Culture);
        internal static string ErrAuthFailure => ResourceManager.GetString("ErrAuthFailure", Culture);
        internal static string ErrBanned => ResourceManager.GetString("ErrBanned", Culture);
        internal static string ErrConnectFailure => ResourceManager.GetString("ErrConnectFailure", Culture);
        internal static string ErrFetchMetadata => ResourceManager.GetString("ErrFetchMetadata", Culture);
        internal static string ErrGeneric => ResourceManager.GetString("ErrGeneric", Culture);
        internal static string ErrMaxTagLenIs191 => ResourceManager.GetString("ErrMaxTagLenIs191", Culture);
        internal static string ErrNeedValidDate => ResourceManager.GetString("ErrNeedValidDate", Culture);
        internal static string ErrNo4BytesCode => ResourceManager.GetString("ErrNo4BytesCode", Culture);
        internal static string ErrProjConn => ResourceManager.GetString("ErrProjConn", Culture);
        internal static string ErrSaveMetadata => ResourceManager.GetString("ErrSaveMetadata", Culture);
        internal static string ErrSendGeneric => ResourceManager.GetString("ErrSendGeneric", Culture);
        internal static string ErrTimeout => ResourceManager.GetString("ErrTimeout", Culture);
        internal static string ErrTooLong => ResourceManager.GetString("ErrTooLong", Culture);
        internal static string ErrVolUnavail => ResourceManager.GetString("ErrVolUnavail", Culture);
        internal static string Err_blank_password_error => ResourceManager.GetString("Err_blank_password_error", Culture);
        internal static string Err_invalid_onetime_token => ResourceManager.GetString("Err_invalid_onetime_token", Culture);
        internal static string Err_require_set_onetime_password => ResourceManager.GetString("Err_require_set_onetime_password", Culture);
        internal static string FileDelivery => ResourceManager.GetString("FileDelivery", Culture);
        internal static string FileOpenFailed => ResourceManager.GetString("FileOpenFailed", Culture);
        internal static string FileSendProgress => ResourceManager.GetString("FileSendProgress", Culture);
        internal static string HOTPMessage => ResourceManager.GetString("HOTPMessage", Culture);
        internal static string HostEnvNotFound => ResourceManager.GetString("HostEnvNotFound", Culture);
        internal static string LimitSetByAdminMax => ResourceManager.GetString("LimitSetByAdminMax", Culture);
        internal static string LimitSetByAdminNomax => ResourceManager.GetString("LimitSetByAdminNomax", Culture);
        internal static string MailerLaunchFailed => ResourceManager.GetString("MailerLaunchFailed", Culture);
        internal static string MyFolder => ResourceManager.GetString("MyFolder", Culture);
        internal static string NodeIsLoading => ResourceManager.GetString("NodeIsLoading", Culture);
        internal static string PasswordRequired => ResourceManager.GetString("PasswordRequired", Culture);
        internal static string PleaseUpdatePaymentException => ResourceManager.GetString("PleaseUpdatePaymentException", Culture);
        internal static string ProhibitFileLink => ResourceManager.GetString("ProhibitFileLink", Culture);
        internal static string ProjStat => ResourceManager.GetString("ProjStat", Culture);
        internal static string ProjStatLimitless => ResourceManager.GetString("ProjStatLimitless", Culture);
        internal static string ProjStatLimitlessNo => ResourceManager.GetString("ProjStatLimitlessNo", Culture);
        internal static string ProjStatNo => ResourceManager.GetString("ProjStatNo", Culture);
        internal static string ProjUserEsq => ResourceManager.GetString("ProjUserEsq", Culture);
        internal static string ProjUserNormal => ResourceManager.GetString("ProjUserNormal", Culture);
        internal static string ProjectList => ResourceManager.GetString("ProjectList", Culture);
        internal static string QeurySendCancel => ResourceManager.GetString("QeurySendCancel", Culture);
        internal static string QuickAccessList => ResourceManager.GetString("QuickAccessList", Culture);
        internal static string RetrySearchOpenAfterMount => ResourceManager.GetString("RetrySearchOpenAfterMount", Culture);
        internal static string SearchMivoto => ResourceManager.GetString("SearchMivoto", Culture);
        internal static string SearchMivotoDesc => ResourceManager.GetString("SearchMivotoDesc", Culture);
        internal static string SendItemsCount => ResourceManager.GetString("SendItemsCount", Culture);
        internal static string StormNotifyDownloadCancelled => ResourceManager.GetString("StormNotifyDownloadCancelled", Culture);
        internal static string StormNotifyDownloadCompleted => ResourceManager.GetString("StormNotifyDownloadCompleted", Culture);
        internal static string StormNotifyDownloadResumeFailed => ResourceManager.GetString("StormNotifyDownloadResumeFailed", Culture);
        internal static string StormNotifyUploadCancelled => ResourceManager.GetString("StormNotifyUploadCancelled", Culture);
        internal static string StormNotifyUploadCompleted => ResourceManager.GetString("StormNotifyUploadCompleted", Culture);
        internal static string StormNotifyUploadResumeFailed => ResourceManager.GetString("StormNotifyUploadResumeFailed", Culture);
        internal static string StormUploadNeedsThisDomain => ResourceManager.GetString("StormUploadNeedsThisDomain", Culture);
        internal static string StormUploadNeedsThisUserLogin => ResourceManager.GetString("StormUploadNeedsThisUserLogin", Culture);
        internal static string TrayCloudSyncStatus => ResourceManager.GetString("TrayCloudSyncStatus", Culture);
        internal static string TrayExit => ResourceManager.GetString("TrayExit", Culture);
        internal static string TrayLogin => ResourceManager.GetString("TrayLogin", Culture);
        internal static string TrayLogout => ResourceManager.GetString("TrayLogout", Culture);
        internal static string TraySyncRoot => ResourceManager.GetString("TraySyncRoot", Culture);
        internal static string ZipLogFailed => ResourceManager.GetString("ZipLogFailed", Culture);
        internal static string address_book_tableview_column_department => ResourceManager.GetString("address_book_tableview_column_department", Culture);
        internal static string address_book_tableview_column_family_name => ResourceManager.GetString("address_book_tableview_column_family_name", Culture);
        internal static string address_book_tableview_column_first_name => ResourceManager.GetString("address_book_tableview_column_first_name", Culture);
        internal static string address_book_tableview_column_group => ResourceManager.GetString("address_book_tableview_column_group", Culture);
        internal static string address_book_tableview_column_mail_address => ResourceManager.GetString("address_book_tableview_column_mail_address", Culture);
        internal static string address_book_tableview_column_member => ResourceManager.GetString("address_book_tableview_column_member", Culture);
        internal static string item_info_cell_title_duration => ResourceManager.GetString("item_info_cell_title_duration", Culture);
        internal static string item_info_cell_title_modifiedAt => ResourceManager.GetString("item_info_cell_title_modifiedAt", Culture);
        internal static string item_info_cell_title_page_count => ResourceManager.GetString("item_info_cell_title_page_count", Culture);
        internal static string item_info_cell_title_pdf_version => ResourceManager.GetString("item_info_cell_title_pdf_version", Culture);
        internal static string item_info_cell_title_resolution => ResourceManager.GetString("item_info_cell_title_resolution", Culture);
        internal static string item_info_cell_title_size => ResourceManager.GetString("item_info_cell_title_size", Culture);
        internal static string item_info_cell_title_uploader => ResourceManager.GetString("item_info_cell_title_uploader", Culture);
        internal static string item_mail_alert_empty_subject => ResourceManager.GetString("item_mail_alert_empty_subject", Culture);
        internal static string item_mail_check_box_notify_title => ResourceManager.GetString("item_mail_check_box_notify_title", Culture);
        internal static string item_mail_check_box_notify_tooltip => ResourceManager.GetString("item_mail_check_box_notify_tooltip", Culture);
        internal static string item_mail_download_limit_title => ResourceManager.GetString("item_mail_download_limit_title", Culture);
        internal static string item_mail_language_title => ResourceManager.GetString("item_mail_language_title", Culture);
        internal static string menu_edit_delete => ResourceManager.GetString("menu_edit_delete", Culture);
        internal static string share_link_window_button_create_title => ResourceManager.GetString("share_link_window_button_create_title", Culture);
        internal static string share_link_result_password => ResourceManager.GetString("share_link_result_password", Culture);
        internal static string share_link_result_title => ResourceManager.GetString("share_link_result_title", Culture);
        internal static string share_link_window_button_update_title => ResourceManager.GetString("share_link_window_button_update_title", Culture);
    }
}
