namespace Libms2.Enums
{
    /// <summary>
    /// A member's role in a project, as the service names it in VolumeUser.role; strongest first.
    /// </summary>
    public enum VolRole
    {
        manager,
        readwrite,
        readonly_download,
        readonly_upload_download,
        readonly_zip_download,
        readonly_watch,
    }
}
