namespace AdvanceGuardCommon.Services.VxApi.Types
{
  /// <summary>
  /// Generic primitives within some of the VideoXPert APIs
  /// </summary>
  public class Primitives
  {
    /// <summary>
    /// Status states
    /// </summary>
    public enum States
    {
      /// <summary>
      /// Calamity, invalid
      /// </summary>
      Unknown,
      
      /// <summary>
      /// Source is offline
      /// </summary>
      Offline,        
      // ReSharper disable once UnusedMember.Global
      /// <summary>
      /// Source is online, no warnings or errors
      /// </summary>
      Online,         
    }
    
    /// <summary>
    /// Data source types
    /// </summary>
    public enum DataSourceTypes
    {
      /// <summary>
      /// Calamity
      /// </summary>
      Unknown,
      /// <summary>
      /// Unknown comes first, so an unset DataSourceTypes field reads as Unknown.
      /// </summary>
      Video,
      // ReSharper disable once UnusedMember.Global
      Audio,
      Metadata,
    }
  }
}
