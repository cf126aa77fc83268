// AuthRequest.cs imports this namespace; nothing from it is used.
namespace Libms2.Utils.SwitchRegistry
{
}
