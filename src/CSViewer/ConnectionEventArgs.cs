using System;

namespace CSViewer
{
    public delegate void StatusChangedHandler(object sender, ConnectionEventArgs e);

    public partial class ConnectionEventArgs : EventArgs
    {
        private string _msg;

        public string Msg
        {
            get { return _msg; }
            set { _msg = value; }
        }
    }

}
