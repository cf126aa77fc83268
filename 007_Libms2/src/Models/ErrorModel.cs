/*
 * Plain error payload with error, type, message and code strings.
 */
namespace Libms2.Models
{
  public class ErrorModel
  {
    public string error;
    public string type;
    public string message;
    public string code;
  }
}
