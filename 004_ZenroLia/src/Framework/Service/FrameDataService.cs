/*
 * Process-wide singleton that holds the startup arguments and raises loading-progress events.
 * ServicesLoader calls ChangeLoadingStage during registration.
 */
namespace ZenroLia.Framework.Service
{
    public delegate void OnLoadingStageChangedHandler(string msg, int current, int total);

    public class FrameDataService
    {
        private static readonly object _lock = new();
        private static FrameDataService? _instance;

        /// <summary>
        /// Created lazily on first access. The second null check inside the lock stops two threads
        /// from each creating an instance.
        /// </summary>
        public static FrameDataService Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new FrameDataService();
                        }
                    }
                }

                return _instance;
            }
        }


        public event OnLoadingStageChangedHandler? OnLoadingStageChanged;
        private int _currentLoadingStage = 1;
        private int _totalLoadingStage = 3;
        public string[] StartupArgs { get; set; } = Array.Empty<string>();
        private FrameDataService()
        {
        }

        /// <summary>
        /// Reports the current counts, then advances and resets total to two past the new current.
        /// Successive calls report (1,3), (2,4), (3,5), so the total is never reached. Calls made
        /// while nobody is subscribed are lost.
        /// </summary>
        public void ChangeLoadingStage(string msg)
        {
            OnLoadingStageChanged?.Invoke(msg, _currentLoadingStage, _totalLoadingStage);
            _currentLoadingStage++;
            _totalLoadingStage = _currentLoadingStage + 2;
        }
    }
}
