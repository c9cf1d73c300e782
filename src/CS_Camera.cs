/*
 * Cycles through a set of Cinemachine cameras with the arrow keys. Only the first camera is left
 * active at start. Right and Left move the index forward or back with wraparound. Input is ignored
 * while the brain is still blending between two cameras.
 */
using UnityEngine;
using Unity.Cinemachine;

public class CS_Camera : MonoBehaviour
{
    [SerializeField] private CinemachineBrain camBrain;
    [SerializeField] private CinemachineCamera[] cameras;

    private int currentCamIdx = 0;

    // Start is called before the first frame update
    void Start()
    {
        for(int i = 0; i < cameras.Length; i++)
        {
            if (i == 0)
                continue;

            cameras[i].gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            if (camBrain.IsBlending)
                return;
            
            currentCamIdx = (currentCamIdx + 1) % cameras.Length;
            // The camera is turned off and on again so it becomes the most recently activated one.
            // Cinemachine makes that camera live when priorities are equal. Wraparound example
            // with 3 cameras: Left from index 0 gives (0 - 1 + 3) % 3 = 2.
            cameras[currentCamIdx].gameObject.SetActive(false);
            cameras[currentCamIdx].gameObject.SetActive(true);
        }

        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            if (camBrain.IsBlending)
                return;

            currentCamIdx = (currentCamIdx - 1 + cameras.Length) % cameras.Length;
            cameras[currentCamIdx].gameObject.SetActive(false);
            cameras[currentCamIdx].gameObject.SetActive(true);
        }
    }
}
