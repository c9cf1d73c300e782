// Stand-in for the Unity engine, which no registry serves: the members that src/ calls, and for the
// host PlayerLoop, LayerMask.DefineUserLayer and LineRenderer.GetPosition. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Quaternion = System.Numerics.Quaternion;

namespace UnityEngine
{
    public class SerializeField : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    /// <summary>
    /// Unity's Space also has Self; this stub has only World, and Rotate ignores relativeTo.
    /// </summary>
    public enum Space { World }

    public enum KeyCode { W, A, S, D, Space, LeftArrow, RightArrow }

    public struct Vector2
    {
        public float x, y;

        public static Vector2 zero => new Vector2();
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3();
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        internal float this[int axis]
        {
            get => axis == 0 ? x : axis == 1 ? y : z;
            set
            {
                if (axis == 0) x = value;
                else if (axis == 1) y = value;
                else z = value;
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 Reflect(Vector3 inDirection, Vector3 inNormal)
        {
            float dot = inDirection.x * inNormal.x + inDirection.y * inNormal.y + inDirection.z * inNormal.z;
            return inDirection - inNormal * (2f * dot);
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public struct Color
    {
        /// <summary>
        /// Unity's Color also has an alpha channel, a, which is 1 in red, green, blue and yellow;
        /// this stub has none.
        /// </summary>
        public float r, g, b;

        public static Color red => new Color { r = 1 };
        public static Color green => new Color { g = 1 };
        public static Color blue => new Color { b = 1 };
        public static Color yellow => new Color { r = 1, g = 1 };
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
    }

    /// <summary>
    /// Unity measures deltaTime from real frames, but this stub makes each frame last exactly
    /// 1/targetFrameRate s, so Time.time grows by that much on each RunFrame.
    /// </summary>
    public static class Time
    {
        internal static float time;

        // Until the game sets a frame rate, a frame lasts 1/60 s.
        public static float deltaTime => 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
    }

    public static class Input
    {
        static HashSet<KeyCode> held = new();
        static HashSet<KeyCode> heldBefore = new();

        internal static void Hold(params KeyCode[] keys)
        {
            heldBefore = held;
            held = new(keys);
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldBefore.Contains(key);
    }

    public class GameObject
    {
        public string name;
        public int layer;
        public readonly Transform transform;
        internal readonly List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            PlayerLoop.objects.Add(this);
        }

        public bool activeSelf { get; private set; } = true;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                behaviour.Send("Awake");
                if (activeSelf)
                    behaviour.Send("OnEnable");
            }
            return component;
        }

        public void SetActive(bool value)
        {
            if (value == activeSelf)
                return;

            activeSelf = value;
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>())
                behaviour.Send(value ? "OnEnable" : "OnDisable");
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        // The host sets the parent; a child keeps its localPosition and turns with its parent.
        public Transform parent;
        /// <summary>
        /// Assigning parent in Unity keeps the world position and changes localPosition; here
        /// localPosition is kept and the world position moves.
        /// </summary>
        public Vector3 localPosition;
        Quaternion localRotation = Quaternion.Identity;

        Quaternion rotation
        {
            get => parent == null ? localRotation : Quaternion.Concatenate(localRotation, parent.rotation);
            set => localRotation = parent == null ? value : Quaternion.Concatenate(value, Quaternion.Inverse(parent.rotation));
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + Turn(localPosition, parent.rotation);
            set => localPosition = parent == null ? value : Turn(value - parent.position, Quaternion.Inverse(parent.rotation));
        }

        public Vector3 forward => Turn(Vector3.forward, rotation);

        // Unity's Euler order: Z, then X, then Y, each around the world axis.
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            float toRadians = MathF.PI / 180f;
            rotation = Quaternion.Concatenate(rotation, Quaternion.CreateFromYawPitchRoll(yAngle * toRadians, xAngle * toRadians, zAngle * toRadians));
        }

        static Vector3 Turn(Vector3 v, Quaternion q)
        {
            System.Numerics.Vector3 turned = System.Numerics.Vector3.Transform(new System.Numerics.Vector3(v.x, v.y, v.z), q);
            return new Vector3(turned.X, turned.Y, turned.Z);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        // Runs the routine to its first yield now; PlayerLoop goes on with it in later frames.
        public void StartCoroutine(IEnumerator routine) => PlayerLoop.Resume(routine);

        // Messages such as Update are the script's own methods, private or not, found by name.
        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class LineRenderer : Component
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPositions(Vector3[] positions) =>
            Array.Copy(positions, this.positions, Math.Min(positions.Length, this.positions.Length));

        public Vector3 GetPosition(int index) => positions[index];
    }

    public class BoxCollider : Component
    {
        // An axis-aligned box around its transform's position.
        public Vector3 center;
        /// <summary>
        /// The box never turns with its transform, whereas a Unity BoxCollider follows its
        /// transform's rotation and scale.
        /// </summary>
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public struct Ray
    {
        public readonly Vector3 origin;
        public readonly Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        /// <summary>
        /// Unity's RaycastHit also gives distance, collider and transform; this stub fills only
        /// point and normal.
        /// </summary>
        public Vector3 point;
        public Vector3 normal;
    }

    public static class Physics
    {
        // The nearest box in the mask that the ray enters within maxDistance.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = ~0)
        {
            hitInfo = default;
            bool found = false;
            foreach (BoxCollider box in PlayerLoop.Active<BoxCollider>())
            {
                // Unity's default mask leaves out the Ignore Raycast layer; here ~0 lets every
                // layer through, layer 2 included.
                if ((layerMask & (1 << box.gameObject.layer)) == 0)
                    continue;

                Vector3 min = box.transform.position + box.center - box.size / 2f;
                Vector3 max = min + box.size;
                float distance = Enter(ray, min, max, out int axis);
                if (distance < 0 || distance > maxDistance)
                    continue;

                // The point lies exactly on the face entered, whose outward normal is the hit's.
                bool positive = ray.direction[axis] > 0;
                Vector3 point = ray.origin + ray.direction * distance;
                Vector3 normal = Vector3.zero;
                point[axis] = positive ? min[axis] : max[axis];
                normal[axis] = positive ? -1 : 1;
                hitInfo = new RaycastHit { point = point, normal = normal };
                maxDistance = distance;
                found = true;
            }
            return found;
        }

        // Where the ray enters the box (distance, face's axis); -1 if it misses or starts inside.
        static float Enter(Ray ray, Vector3 min, Vector3 max, out int axis)
        {
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            axis = -1;
            for (int a = 0; a < 3; a++)
            {
                float origin = ray.origin[a];
                float direction = ray.direction[a];
                if (direction == 0)
                {
                    if (origin < min[a] || origin > max[a])
                        return -1;
                    continue;
                }

                float near = (min[a] - origin) / direction;
                float far = (max[a] - origin) / direction;
                if (near > far)
                    (near, far) = (far, near);
                if (near > enter)
                {
                    enter = near;
                    axis = a;
                }
                exit = Math.Min(exit, far);
            }
            return enter >= 0 && enter <= exit ? enter : -1;
        }
    }

    public struct LayerMask
    {
        // Unity's built-in layers; the project's own user layers come from the host.
        static readonly string[] names = new[] { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" }
            .Concat(new string[26]).ToArray();

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static void DefineUserLayer(int layer, string layerName) => names[layer] = layerName;
    }

    public static class Gizmos
    {
        /// <summary>
        /// The colour starts black, with all channels zero, while Unity's Gizmos.color starts
        /// white.
        /// </summary>
        public static Color color;

        // What the scene view shows for the last frame.
        public static readonly List<(Vector3 from, Vector3 to, Color color)> lines = new();
        public static readonly List<(Vector3 center, float radius, Color color)> spheres = new();

        public static void DrawLine(Vector3 from, Vector3 to) => lines.Add((from, to, color));
        public static void DrawSphere(Vector3 center, float radius) => spheres.Add((center, radius, color));
    }

    // The host's side of the engine: the scene's objects and the frames that run them.
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new();
        static readonly List<(IEnumerator routine, int frame, float time)> waiting = new();
        static int frameCount;

        internal static List<T> Active<T>() =>
            objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<T>()).ToList();

        // One frame with these keys held: Start, Update, the coroutines due, then the gizmos.
        public static void RunFrame(params KeyCode[] held)
        {
            frameCount++;
            Time.time += Time.deltaTime;
            Input.Hold(held);
            foreach (MonoBehaviour behaviour in Active<MonoBehaviour>().Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (MonoBehaviour behaviour in Active<MonoBehaviour>())
                behaviour.Send("Update");

            var due = waiting.FindAll(c => c.frame < frameCount && c.time <= Time.time);
            waiting.RemoveAll(due.Contains);
            foreach (var coroutine in due)
                Resume(coroutine.routine);

            Gizmos.lines.Clear();
            Gizmos.spheres.Clear();
            foreach (MonoBehaviour behaviour in Active<MonoBehaviour>())
                behaviour.Send("OnDrawGizmos");
        }

        internal static void Resume(IEnumerator routine)
        {
            if (routine.MoveNext())
                waiting.Add((routine, frameCount, Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f)));
        }

        // Empties the scene and resets the clock, frame rate and keys.
        public static void Clear()
        {
            objects.Clear();
            waiting.Clear();
            frameCount = 0;
            Time.time = 0;
            Application.targetFrameRate = -1;
            Input.Hold();
            Input.Hold();
        }
    }
}
