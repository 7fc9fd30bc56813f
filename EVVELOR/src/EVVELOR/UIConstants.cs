namespace EVVELOR
{
    /// <summary>
    /// Sizes of the bulk "apply" toggles of the options panel, and the width they add to it.
    /// </summary>
    public static class UIConstants
    {
        public const int cBULK_WIDTH = 30;
        public const int cBULK_HEIGHT = 30;
        public const int cBULK_MARGIN = 2;
        public const int cBULK_EXTRA_FORM_WIDTH = cBULK_WIDTH + 16;
    }
}
