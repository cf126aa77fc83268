namespace Mivoto.Interfaces
{
    /// <summary>
    /// A packet pushed through the module's IPusherPacket subject to whoever observes it.
    /// </summary>
    public interface IPusherPacket
    {
    }
}
