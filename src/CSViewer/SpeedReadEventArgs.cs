using System;

namespace CSViewer
{
    public delegate void SpeedReadingHandler(object sender, SpeedReadEventArgs e);

    public partial class SpeedReadEventArgs : EventArgs
    {
        private float _upSpeed;

        public float UpSpeed
        {
            get { return _upSpeed; }
            set { _upSpeed = value; }
        }
        private float _downSpeed;

        public float DownSpeed
        {
            get { return _downSpeed; }
            set { _downSpeed = value; }
        }
    }
}
