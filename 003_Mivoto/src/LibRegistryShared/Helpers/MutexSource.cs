namespace LibRegistryShared.Helpers
{
    /// <summary>
    /// The lock that the registry writes of one sync engine share. Reset drops the writes asked
    /// for before it that have not started yet (a new session begins).
    /// </summary>
    public class MutexSource
    {
        internal int Generation { get; private set; }

        public void Reset()
        {
            lock (this)
            {
                Generation += 1;
            }
        }
    }
}
