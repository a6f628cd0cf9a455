using System;

namespace CSViewer
{
    public delegate void StatusChangedHandler(object sender, ConnectionEventArgs e);

    public class ConnectionEventArgs : EventArgs
    {
        private ConnStatus _status;

        public ConnStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }
        private string _msg;

        public string Msg
        {
            get { return _msg; }
            set { _msg = value; }
        }
    }

}
