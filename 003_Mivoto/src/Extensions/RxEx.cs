// LoginForm.cs imports this namespace; nothing from it is used.
namespace Mivoto.Extensions.RxEx
{
}
