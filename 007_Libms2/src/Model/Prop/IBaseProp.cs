namespace Libms2.Model.Prop
{
    /// <summary>
    /// Marker shared by the typed property values; no member of it is called.
    /// </summary>
    public interface IBaseProp
    {
    }
}
