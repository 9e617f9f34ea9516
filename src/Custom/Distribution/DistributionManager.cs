/*
 * Runs as a single persistent Unity object that owns the Steam channel. The channel is created on
 * first access to Instance or Init. It forwards Unity's Update and OnDisable to the channel, and
 * turns platform shutdown or duration-control events into a game quit.
 */
using UnityEngine;

namespace Custom.Distribution
{
    [DisallowMultipleComponent]
    public class DistributionManager : MonoBehaviour
    {
        public static DistributionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // Unity runs Awake inside AddComponent, so Channel already exists when the
                    // next line reads it. InitOK is copied only this once.
                    instance = new GameObject("DistributionManager").AddComponent<DistributionManager>();
                    InitOK = instance.Channel.InitOK;
                }
                return instance;
            }
        }
        static DistributionManager instance = null;

        public static bool InitOK = false;
        public static bool Init()
        {
            var t = Instance;
            return InitOK;
        }


        public DistributionChannel Channel = null;


        public void Awake()
        {
            // Keeps the manager, and so the Steam session, alive across scene loads.
            DontDestroyOnLoad(this);
            Channel = new ChannelSteam();
            if (!Channel.Init())
            {
                Debug.Log("ChannelSteam Init failed!");
                // A failed channel setup quits the game instead of running without the platform.
                SingletonMonoBehaviour<GlobalManager>.Instance.QuitWithoutConfrim();
            }
        }

        private void Update()
        {
            Channel?.Update();
        }

        public void OnDisable()
        {
            // Disabling the component destroys the channel, which for Steam shuts down the client.
            Channel?.Destroy();
        }

        public static void OnPlatformQuit()
        {
            SingletonMonoBehaviour<GlobalManager>.Instance.QuitWithoutConfrim();
        }

        public static void OnAntiIndulgence()
        {
            SingletonMonoBehaviour<GlobalManager>.Instance.QuitWithoutConfrim();
        }
    }
}
