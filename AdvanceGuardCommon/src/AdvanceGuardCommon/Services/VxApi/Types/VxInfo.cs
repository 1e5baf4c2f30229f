using AdvanceGuardCommon.Extensions;

namespace AdvanceGuardCommon.Services.VxApi.Types
{
  /// <summary>
  /// VideoXpert login information
  /// </summary>
  public class VxInfo
  {
    public string Host { get; set; }
    public ushort Port { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    /// <summary>
    /// A valid AuthToken is enough for IsValid. Without one, both Username and Password must be
    /// valid, besides Host and a nonzero Port.
    /// </summary>
    public string AuthToken { get; set; }

    /// <summary>
    /// Is the info valid
    /// </summary>
    public bool IsValid => Host.IsValid() && Port != 0 && (Username.IsValid() && Password.IsValid() || AuthToken.IsValid());
  }
}
