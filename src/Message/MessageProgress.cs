namespace Gartetix.GartetixX.Message
{
    /// <summary>
    /// The progress display that a caller shows while a job runs; the job hides it when it ends.
    /// </summary>
    public static class MessageProgress
    {
        public static bool IsShown { get; private set; }

        public static void Show()
        {
            IsShown = true;
        }

        public static void Hide()
        {
            IsShown = false;
        }
    }
}
