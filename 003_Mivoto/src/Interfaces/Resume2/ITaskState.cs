namespace Mivoto.Interfaces.Resume2
{
    /// <summary>
    /// The state of one transfer task; the states are the classes of TaskStates.
    /// </summary>
    public interface ITaskState
    {
    }
}
