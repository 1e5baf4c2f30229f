using AdvanceGuardCommon.Extensions;

namespace AdvanceGuardCommon.Services.GalvazaApi.Types
{
    /// <summary>
    /// Info used to connect to a Galvaza radar.
    /// </summary>
    public class GalvazaInfo
    {
        /// <summary>
        /// Address to connect to the radar.
        /// </summary>
        public string Host { get; set; }
        
        /// <summary>
        /// Port to connect to the radar.
        /// </summary>
        public ushort Port { get; set; }

        public GalvazaInfo() { }

        /// <summary>
        /// If Host and Port are valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // A null Host counts as invalid rather than throwing; port 0 is treated as unset.
                return Host.IsValid() && Port != 0;
            }
        }
    }
}
