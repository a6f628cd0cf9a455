using System;

namespace CSViewer
{
    public delegate void ChannelEventHandler(object sender, ChannelEventArgs e);

    public partial class ChannelEventArgs : EventArgs
    {
        private short _active;

        public short Active
        {
            get { return _active; }
            set { _active = value; }
        }
    }
}
