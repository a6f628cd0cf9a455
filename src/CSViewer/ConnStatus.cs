namespace CSViewer {
    public enum ConnStatus {
        CONNECTING = 0,
        CONNECTED = 1,
        FAILED = 2,
        DROPED = 3,
        DISCONNECTING = 4,
        DISCONNECTED = 5,
        ERROR = 6
    };
}
