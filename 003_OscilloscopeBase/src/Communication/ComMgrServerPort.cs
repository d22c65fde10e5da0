using System.Windows;

namespace OscilloscopeBase.Communication
{
    /// <summary>
    /// The TCP port of the communication manager on 127.0.0.1, from the ComMgrPort setting of this
    /// library (Properties.Settings).
    /// </summary>
    public class ComMgrServerPort
    {
        /// <summary>
        /// The owner is not used: reading the setting shows no window.
        /// </summary>
        public ComMgrServerPort(Window owner)
        {
        }

        public int ComMgrPort
        {
            get { return Properties.Settings.Default.ComMgrPort; }
        }
    }
}
