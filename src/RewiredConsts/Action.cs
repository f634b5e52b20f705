namespace RewiredConsts {
    /// <summary>
    /// Actions named by the overlays that step through a list left and right. They are the UI tab
    /// actions of <see cref="ActionID"/>.
    /// </summary>
    public static class Action {
        public const int UIOverlayLeft = ActionID.UIPrevTab;
        public const int UIOverlayRight = ActionID.UINextTab;
    }
}
