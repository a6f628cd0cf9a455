using System.Windows.Forms;
using System.Drawing.Imaging;

namespace CSViewer {
    public enum Adjust {
        R_GAIN = 0,
        G_GAIN = 1,
        B_GAIN = 2,
        R_OFFSET = 3,
        G_OFFSET = 4,
        B_OFFSET = 5,
        COLOR_OFFSET = 6,
    };
}
