/*
 * Single-field payload holding a digest string.
 */
namespace Libms2.Models
{
  public class DigestModel
  {
    public string digest;
  }
}
