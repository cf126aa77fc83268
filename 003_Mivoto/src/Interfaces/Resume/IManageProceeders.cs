/*
 * Exposes Proceeder objects in an ObservableCollection, which raises change notifications as items
 * are added or removed.
 */
using Mivoto.Util.Resume;
using System.Collections.ObjectModel;

namespace Mivoto.Interfaces.Resume
{
    public interface IManageProceeders
    {
        ObservableCollection<Proceeder> Proceeders { get; }
    }
}
