namespace CSViewer {
    public enum DataType {
        UNKNOWN = 0,
        COMMAND = 1,
        MESSAGE = 2,
        VIDEO = 3,
        RLE_VIDEO = 4
    };
}
