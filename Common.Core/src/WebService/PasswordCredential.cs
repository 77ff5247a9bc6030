/*
 * Holds a login and password as two plain settable strings.
 */
namespace Common.Core.WebService
{
  public class PasswordCredential
  {
    public string Login { get; set; }
    public string Password { get; set; }
  }
}
