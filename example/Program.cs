// The start: plays the Unity engine's part for src/. It builds the scene, then runs one frame for
// each line of standard input, with the KeyCode names on it held, and prints what the frame left.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Unity.Cinemachine;
using UnityEngine;

// The command-line arguments become the config settings, and building the scene first clears
// whatever an earlier scene left in PlayerLoop.
CannonScene scene = new CannonScene(args);
string line;
for (int frame = 1; (line = Console.ReadLine()) != null; frame++)
{
    // Names are split on spaces with empty entries dropped, so a blank line runs a frame with no
    // key held; Enum.Parse is case-sensitive and throws on a name that is not a KeyCode, which
    // ends the run.
    KeyCode[] held = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Enum.Parse<KeyCode>).ToArray();
    PlayerLoop.RunFrame(held);
    LineRenderer path = scene.lineRenderer;
    string last = path.positionCount > 0 ? path.GetPosition(path.positionCount - 1).ToString() : "none";
    // The gizmo counts cover this frame alone, since RunFrame clears both lists before it calls
    // OnDrawGizmos, and the camera named is the active one enabled last.
    Console.WriteLine($"frame {frame}: forward {scene.pivotRotCanon.forward}, path {path.positionCount} points ending {last}, "
        + $"bullet {scene.bullet.position}, camera {scene.brain.ActiveVirtualCamera.gameObject.name}"
        + $"{(scene.brain.IsBlending ? " blending" : "")}, gizmos {Gizmos.lines.Count} lines {Gizmos.spheres.Count} spheres");
}

public class CannonScene
{
    public readonly CS_GameConfig config;
    public readonly GameObject ground;
    public readonly Transform pivotRotCanon, pivotShoot, bullet;
    public readonly LineRenderer lineRenderer;
    public readonly CinemachineBrain brain;
    public readonly CinemachineCamera[] cameras;

    // Settings are name=value, set on CS_GameConfig as the Inspector does, within each [Range].
    public CannonScene(params string[] settings)
    {
        // Clear comes first so that the objects built below are the only ones in the scene and the
        // clock starts at zero.
        PlayerLoop.Clear();
        config = new GameObject("GameConfig").AddComponent<CS_GameConfig>();
        foreach (string[] setting in settings.Select(s => s.Split('=')))
        {
            // An unknown field name gives a null field, so the next line throws; a setting with no
            // '=' has no setting[1] and throws on the read below.
            FieldInfo field = typeof(CS_GameConfig).GetField(setting[0]);
            RangeAttribute range = field.GetCustomAttribute<RangeAttribute>();
            // A field without [Range] is taken as a bool, and a ranged one is clamped before it is
            // converted, so an int field with [Range(1, 10)] given "15" gets 10.
            object value = range == null ? bool.Parse(setting[1])
                : Convert.ChangeType(Math.Clamp(float.Parse(setting[1], CultureInfo.InvariantCulture), range.min, range.max), field.FieldType);
            field.SetValue(config, value);
        }

        // The ground's top is y = 0; the wall stands some 30 units ahead of the cannon.
        ground = Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(20000, 1, 20000));
        // The wall's near face is at z = 29.5, and it is 20 units wide and 10 high, standing on
        // the ground.
        Box("Wall", new Vector3(0, 5, 30), new Vector3(20, 10, 1));

        pivotRotCanon = new GameObject("PivotRotCanon").transform;
        pivotRotCanon.position = new Vector3(0, 1, 0);
        pivotShoot = new GameObject("PivotShoot").transform;
        pivotShoot.parent = pivotRotCanon;
        // The offset is local to the parent set above, so the shooting point stays 1.5 units ahead
        // along whatever way pivotRotCanon faces.
        pivotShoot.localPosition = new Vector3(0, 0, 1.5f);

        // Layer 6 must be named before NameToLayer is called, which otherwise returns -1.
        LayerMask.DefineUserLayer(6, "Bullet");
        GameObject bulletObject = Box("Bullet", new Vector3(0, 0.5f, -3), new Vector3(1, 1, 1));
        bulletObject.layer = LayerMask.NameToLayer("Bullet");
        bullet = bulletObject.transform;

        GameObject canonObject = new GameObject("Canon");
        lineRenderer = canonObject.AddComponent<LineRenderer>();
        // AddComponent runs Awake and OnEnable at once, so the fields serialized below are in
        // place only from Start on, in the first frame.
        CS_Canon canon = canonObject.AddComponent<CS_Canon>();
        Serialize(canon, "gameConfig", config);
        Serialize(canon, "pivotRotCanon", pivotRotCanon);
        Serialize(canon, "pivotShoot", pivotShoot);
        Serialize(canon, "bullet", bullet);
        Serialize(canon, "lineRenderer", lineRenderer);

        brain = new GameObject("Brain").AddComponent<CinemachineBrain>();
        // The cameras are enabled in order, so Camera 3 is live at first, because the brain takes
        // the active camera enabled last.
        cameras = Enumerable.Range(1, 3).Select(i => new GameObject("Camera " + i).AddComponent<CinemachineCamera>()).ToArray();
        CS_Camera cameraSwitch = new GameObject("Cameras").AddComponent<CS_Camera>();
        Serialize(cameraSwitch, "camBrain", brain);
        Serialize(cameraSwitch, "cameras", cameras);
    }

    public static GameObject Box(string name, Vector3 position, Vector3 size)
    {
        GameObject box = new GameObject(name);
        box.transform.position = position;
        box.AddComponent<BoxCollider>().size = size;
        return box;
    }

    // Private [SerializeField] fields are set by reflection, as Unity's loader does.
    static void Serialize(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
