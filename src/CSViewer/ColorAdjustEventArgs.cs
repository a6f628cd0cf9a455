using System;

namespace CSViewer
{
    public delegate void ColorAdjustHandler(object sender, ColorAdjustEventArgs e);

    public partial class ColorAdjustEventArgs : EventArgs
    {
        private double[] _gain;

        public double[] Gain
        {
            get { return _gain; }
            set { _gain = value; }
        }
        private double[] _offset;

        public double[] Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

    }
}
