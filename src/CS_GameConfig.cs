/*
 * Holds the tuning values and gizmo switches that CS_Canon reads each frame. It also caps the
 * target frame rate at 30 on Awake.
 */
using UnityEngine;

public class CS_GameConfig : MonoBehaviour
{
    [Header("Debug")]
    public bool drawTrayectory_line;
    public bool drawTrayectory_parabolic;
    public bool drawReflections_Line;

    private void Awake()
    {
        Application.targetFrameRate = 30;
    }

    [Range(-20f, -9.81f)]
    public float gravity = -9.81f;

    [Range(1f, 50f)]
    public float shootForce = 25f;

    /// <summary>
    /// Fraction of speed removed at each bounce; 0.5 halves it.
    /// </summary>
    [Range(0.1f, 1.0f)]
    public float lossForce = 0.5f;

    [Range(2, 5)]
    public int nReflections = 3;

    [Range(0.01f, 0.2f)]
    public float trayectoryResolution = 0.1f;

    [Range(0.1f, 1f)]
    public float bulletMass = 1.0f;

    public bool drawReflections_Parabolic = true;
    
}
