/*
 * IResumeJob turns a ProceederSource into a Proceeder; IResumeCommonStatus reports done and failed
 * flags and a file title, and allows cancelling.
 */
using Mivoto.Util.Resume;

namespace Mivoto.Interfaces.Resume
{
    public interface IResumeJob
    {
        Proceeder Proceed(ProceederSource source);
    }

    public interface IResumeCommonStatus
    {
        bool Done { get; }
        bool Failed { get; }
        void Cancel();
        string FileTitle { get; }
    }
}
