// TopDownStackPanel.cs imports these from a shared library that is not shipped; nothing of them is called.
namespace LibMisc
{
    public static class MsgLogger
    {
    }

    public static class Utili
    {
    }
}
