// Stand-in for the Cinemachine package, which no registry serves: the live camera is the active
// CinemachineCamera enabled last, and the brain blends to a new live camera for two seconds.
using System.Linq;
using UnityEngine;

namespace Unity.Cinemachine
{
    public class CinemachineCamera : MonoBehaviour
    {
        static int enableCount;
        internal int enabledAt;

        void OnEnable()
        {
            enabledAt = ++enableCount;
        }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        // The package's default blend time.
        const float blendTime = 2f;
        CinemachineCamera lastLive;
        float blendEnd;

        public CinemachineCamera ActiveVirtualCamera =>
            PlayerLoop.Active<CinemachineCamera>().OrderBy(c => c.enabledAt).LastOrDefault();

        public bool IsBlending => Time.time < blendEnd;

        void Update()
        {
            CinemachineCamera live = ActiveVirtualCamera;
            // The first live camera is cut to; a later one is blended to.
            if (lastLive != null && live != lastLive)
                blendEnd = Time.time + blendTime;
            lastLive = live;
        }
    }
}
