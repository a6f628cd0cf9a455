namespace CSViewer {
    public enum KeyFlag {
        down = 1,
        up = 2
    };
}
