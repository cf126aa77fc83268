using Libms2.Enums;
using Mivoto.EventArgClasses;
using Mivoto.Usecases;
using Mivoto.Util;

namespace Mivoto
{
    /// <summary>
    /// Numeric values are explicit, so reordering the members does not change them.
    /// </summary>
    enum DownloadLimit
    {
        None = 0,
        Once = 1,
        OnlyPreview = 2
    }

    public interface IGoToLogin
    {
        void CallLogin(string withErrorMessage);
    }

    /// <summary>
    /// Values are implicit and start at None = 0, the default; inserting or reordering members
    /// shifts every later value.
    /// </summary>
    public enum MivotoConnState
    {
        None,
        Connected,
        Connecting,
        StartupConnected,
        StartupConnecting,
        StartupReconnecting,
        Reconnecting,
        ReconnFailure,
        ReconnWillRetry,
        Reconnected,
        ReconnWait,
        ReconnCancel,
        StartupConnCancel,
        ConnCancel,
    }
}
