/*
 * Lists the session-token request types as ushort codes 0x0000 to 0x0008, and declares
 * IControlQuota, whose EatSpace takes a long size.
 */
namespace Libafp2fuse
{
    public enum FPGetSessionTokenType : ushort
    {
    kLoginWithoutID = 0x0000,
    kLoginWithID = 0x0001,
    kReconnWithID = 0x0002,
    kLoginWithTimeAndID = 0x0003,
    kReconnWithTimeAndID = 0x0004,
    kRecon1Login = 0x0005,
    kRecon1ReconnectLogin = 0x0006,
    kRecon1RefreshToken = 0x0007,
    kGetKerberosSessionKey = 0x0008,
}

    public interface IControlQuota
    {
        void EatSpace(long size);
    }
}
