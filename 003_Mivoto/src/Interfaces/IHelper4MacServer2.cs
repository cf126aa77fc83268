/*
 * Contract for a helper that is started, stopped and told as drive letters, mount points and
 * mapped paths come and go.
 */
namespace Mivoto.Interfaces {
    public interface IHelper4MacServer2 {
        void Start(); /* macサーバの開始 */
        void Stop(); /* macサーバの停止 */
        void DokanOff(string mountPoint);
        void DokanOn(string mountPoint);
        void AttachDrive(string drive);
        void AttachMap(string path);
        void DetachDrive(string drive);
        void DetachMap(string path);
    }
}
