using System.Collections.Generic;

namespace Symerix.WinControls.Graph
{
    /// <summary>
    /// Represents a collection of channels
    /// </summary>
    public class ChannelCollection : System.Collections.Generic.List<Channel>
    {
        /// <summary>
        /// Creates a collection of 6 channels
        /// </summary>
        public ChannelCollection() : base(6) { }

    }
}
