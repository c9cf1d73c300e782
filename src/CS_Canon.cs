/*
 * Aims a cannon with WASD and predicts its shot as a sampled parabola that bounces off colliders.
 * The path is shown with a LineRenderer, and Space sends a bullet along the predicted points. Each
 * frame Update rotates, then rebuilds the points, then checks for a shot, so the bullet follows
 * the path for the current aim. Shooting clears canUpdate until BulletTravel finishes, which
 * freezes both aim and prediction while the bullet moves. Tuning comes from a shared
 * CS_GameConfig, and OnDrawGizmos draws optional editor overlays that recompute their own paths.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CS_Canon : MonoBehaviour
{
    [SerializeField] private CS_GameConfig gameConfig;

    [SerializeField] private Transform pivotRotCanon;
    [SerializeField] private Transform pivotShoot;
    [SerializeField] private Transform bullet;

    [SerializeField] private LineRenderer lineRenderer;
    
    /// <summary>
    /// Filled only by the parabolic reflection gizmo, then drawn as spheres in the same call.
    /// </summary>
    List<Vector3> debug_points = new List<Vector3>();
    List<Vector3> debug_hitPoints = new List<Vector3>();

    /// <summary>
    /// Rebuilt every frame while canUpdate is true. Both BulletTravel and the LineRenderer read it,
    /// and it cannot change mid-flight because updates are paused.
    /// </summary>
    List<Vector3> points = new List<Vector3>();
    /// <summary>
    /// Point of the latest bounce, used as the end of the straight-line gizmo.
    /// </summary>
    Vector3 hitPoint;

    Vector2 rotAxis = Vector2.zero;
    float rotSpeed = 50f;
    float bulletRadius = 0.5f;

    /// <summary>
    /// Seconds BulletTravel waits between points. The parabolic gizmo also uses it as its time
    /// cursor and leaves it at 0.
    /// </summary>
    float step = 0f;
    private int layerToExclude;
    private int layerMask;

    bool canUpdate = true;

    // Start is called before the first frame update
    void Start()
    {
        layerToExclude = LayerMask.NameToLayer("Bullet");  // Get the layer index by name
        // Raycasts with this mask skip objects on the Bullet layer, so the moving bullet cannot
        // cut the predicted path short.
        layerMask = ~(1 << layerToExclude);  // Invert the bitmask to exclude the selected layer
    }

    // Update is called once per frame
    void Update()
    {
        if (!canUpdate)
            return;

        Canon_Rotation();
        CalculateTrayectory_Parabolic();
        Canon_Shoot();
    }

    private void Canon_Rotation()
    {
        if(Input.GetKey(KeyCode.W))
        {
            rotAxis.y = 1 * rotSpeed * Time.deltaTime;
        }
        else if (Input.GetKey(KeyCode.S))
        {
            rotAxis.y = -1 * rotSpeed * Time.deltaTime;
        }
        else
        {
            rotAxis.y = 0;
        }

        if (Input.GetKey(KeyCode.D))
        {
            rotAxis.x = 1 * rotSpeed * Time.deltaTime;
        }
        else if (Input.GetKey(KeyCode.A))
        {
            rotAxis.x = -1 * rotSpeed * Time.deltaTime;
        }
        else
        {
            rotAxis.x = 0;
        }

        // Turns at rotSpeed degrees per second about the world axes, with W/S on X and A/D on Y.
        // The vertical value is negated so W pitches the barrel up. At 30 fps one frame turns 50 /
        // 30 ≈ 1.67 degrees.
        pivotRotCanon.Rotate(-rotAxis.y, rotAxis.x, 0.0f, Space.World);
    }

    private void Canon_Shoot()
    {
        if(Input.GetKeyDown(KeyCode.Space))
        {
            Shoot();
        }
    }

    private void Shoot()
    {
        canUpdate = false;
        // Starts at the muzzle so the first move goes from the barrel to points[0].
        bullet.position = pivotShoot.position;
        StartCoroutine(BulletTravel());
    }

    IEnumerator BulletTravel()
    {
        for (int i = 0; i < points.Count; i++)
        {
            Vector3 endpoint = points[i];
            // Keeps the bullet's centre at least one radius above y = 0.
            endpoint.y = Mathf.Max(bulletRadius, endpoint.y);
            bullet.position = endpoint;
            yield return new WaitForSeconds(step);
        }

        canUpdate = true;

        yield return null;
    }

    private void CalculateTrayectory_Parabolic()
    {
        points.Clear();
        
        // Velocity is the shot force divided by mass. With force 25 and mass 0.5 the launch speed
        // is 50.
        Vector3 currentVelocity = gameConfig.shootForce *  pivotShoot.forward / gameConfig.bulletMass;
        Vector3 inicialPos = pivotShoot.position;
        float g = gameConfig.gravity;
        float res = gameConfig.trayectoryResolution;
        RaycastHit hitInfo;
        float time = 0;

        // At most 100 iterations. An iteration that hits something adds no point but still counts
        // toward the limit.
        for (int i = 0; i < 100; i++)
        {
            Vector3 pointA = GetTrayectoryPoint(time, currentVelocity, inicialPos, g);
            Vector3 pointB = GetTrayectoryPoint(time + res, currentVelocity, inicialPos, g);
            Vector3 direction = (pointB - pointA).normalized;

            Ray ray = new Ray(pointA, direction);
            float distance = Vector3.Distance(pointA, pointB);
            // Casts along the chord between two consecutive samples, so only contacts within that
            // segment count.
            if (Physics.Raycast(ray, out hitInfo, distance, layerMask))
            {
                // New velocity keeps the old speed along the reflected direction, scaled by 1 -
                // lossForce; with loss 0.5, speed 20 becomes 10.
                currentVelocity = Vector3.Reflect(direction, hitInfo.normal) * currentVelocity.magnitude * (1.0f - gameConfig.lossForce);
                inicialPos = hitInfo.point;
                hitPoint = hitInfo.point;
                // Restarting time at 0 makes GetTrayectoryPoint trace a new arc from the hit point
                // with the reflected velocity.
                time = 0;
            }
            else
            {
                if (points.Count < 100)
                {
                    points.Add(pointA);
                }
                else
                {
                    points[i] = pointA;
                }
            
                time += res;
            }
            
            // Stops once a sample is below y = 0 or a bounce has reduced the speed below 0.01. The
            // sample below zero has already been added to points.
            if (pointA.y < 0 || currentVelocity.magnitude < 0.01f)
            {
                break;
            }
        }

        lineRenderer.positionCount = points.Count;
        lineRenderer.SetPositions(points.ToArray());
    }

    private Vector3 GetTrayectoryPoint(float _time, Vector3 _velocity, Vector3 _inicialPos, float _gravity)
    {
        //formula => x = V0 * t + 0.5 * g * t * t

        return Vector3.up * _gravity * (0.5f * _time * _time) + _velocity * _time + _inicialPos;
    }

    private void OnDrawGizmos()
    {
        if (gameConfig.drawTrayectory_line)
        { onDrawTrayectory_Line(); }

        if (gameConfig.drawTrayectory_parabolic)
        { onDrawTrayectory_Parabolic(); }

        if (gameConfig.drawReflections_Line)
        { onDrawTrayectory_Reflections_Lines(); }

        if (gameConfig.drawReflections_Parabolic)
        { onDrawTrayectory_Reflections_Parabolic(); }
    }

    private void onDrawTrayectory_Line()
    {
        // Spheres are spaced distance × resolution apart, which gives 1 / resolution of them.
        // Example: distance 20 and resolution 0.1 give dist 2 × 1 = 2, so 10 spheres.
        Gizmos.DrawLine(pivotShoot.position, hitPoint);
        int nPoints = 10;
        float distance = Vector3.Distance(pivotShoot.position, hitPoint);
        float dist = distance / nPoints;
        dist = dist * gameConfig.trayectoryResolution * 10f;
        nPoints = (int)(distance / dist);
        float porcentage = 0f;

        for (int i = 0; i < nPoints; i++)
        {
            porcentage = i * dist;
            porcentage = porcentage / distance;
            Gizmos.DrawSphere(Vector3.Lerp(pivotShoot.position, hitPoint, porcentage), 0.3f);
        }
    }

    private void onDrawTrayectory_Parabolic()
    {
        Vector3 currentVelocity = pivotShoot.forward * gameConfig.shootForce;
        float g = gameConfig.gravity;
        Vector3 currentPoint = Vector3.zero;

        // currentPoint starts at zero, so the loop always runs at least once. It stops when a
        // sample leaves the band between y = -1 and y = 20.
        while (currentPoint.y > -1.0f
               && currentPoint.y < 20.0f)
        {
            currentPoint = GetTrayectoryPoint(step, currentVelocity, pivotShoot.position, g);

            Gizmos.DrawSphere(currentPoint, 0.3f);

            //draw gravity
            Vector3 fg = Vector3.down * g * (0.5f * step * step);
            // Because g is negative, fg points up, so this red line hangs down from the point by
            // the drop gravity has added so far.
            Gizmos.color = Color.red;
            Gizmos.DrawLine(currentPoint, currentPoint - fg);
            //step end

            step += gameConfig.trayectoryResolution;

            //draw movement dir
            Vector3 currentDir = currentVelocity * step;
            Gizmos.color = Color.green;
            Gizmos.DrawLine(currentPoint, currentPoint + currentDir);
        }

        // Reset so the next gizmo pass and BulletTravel start from zero.
        step = 0f;
    }

    private void onDrawTrayectory_Reflections_Lines()
    {
        //initial data
        Vector3 initialPos = pivotShoot.position;
        Vector3 initialDir = pivotShoot.forward * 100f;
        Ray ray = new Ray(initialPos, initialDir);

        RaycastHit hitInfo;
        Vector3 hitNormal = Vector3.zero;
        Vector3 hitPoint = Vector3.zero;

        Gizmos.DrawLine(initialPos, initialPos + pivotShoot.forward * 20f);

        for (int i = 0; i < gameConfig.nReflections; i++)
        {
            Gizmos.color = i % 2 == 0 ? Color.yellow : Color.blue;

            // After the first pass each ray starts at the previous hit and follows its reflected
            // direction. A miss leaves them unchanged, so later passes repeat the same ray.
            if (i > 0)
            {
                initialPos = hitPoint;
                initialDir = hitNormal;
                ray = new Ray(initialPos, initialDir);
            }

            if (Physics.Raycast(ray, out hitInfo))
            {
                hitNormal = Vector3.Reflect(ray.direction, hitInfo.normal).normalized;
                hitPoint = hitInfo.point;

                Gizmos.DrawSphere(hitInfo.point, 1.0f);

                Gizmos.DrawLine(hitInfo.point, hitInfo.point + hitNormal * 30.0f);
            }
        }
    }

    private void onDrawTrayectory_Reflections_Parabolic()
    {
        //initial data
        Vector3 pos = pivotShoot.position;
        Vector3 currentVelocity = pivotShoot.forward * gameConfig.shootForce;
        RaycastHit hitInfo;
        float time = 0f;
        float g = gameConfig.gravity;
        float res = gameConfig.trayectoryResolution;
        float posY = 0.0f;
        int nReflec = 0;
        int cont = 0;
        debug_points.Clear();
        debug_hitPoints.Clear();

        // posY starts at 0 so the loop runs. It stops once a sample falls below 0 or after 100
        // steps.
        while (posY >= 0.0f
               && cont < 100)
        {
            Vector3 p1 = GetTrayectoryPoint(time, currentVelocity, pos, g);
            Vector3 p2 = GetTrayectoryPoint(time + res, currentVelocity, pos, g);
            Vector3 direction = (p2 - p1).normalized;
            float dist = Vector3.Distance(p1, p2);

            Gizmos.DrawLine(p1, p1 + direction * dist);

            if (Physics.Raycast(new Ray(p1, direction), out hitInfo, dist))
            {
                debug_hitPoints.Add(hitInfo.point);
                // Unlike the runtime path, this reflects the full velocity vector. Example:
                // (10,-5,0) off a floor with normal up becomes (10,5,0), and with loss 0.5 it
                // becomes (5,2.5,0).
                currentVelocity = Vector3.Reflect(currentVelocity, hitInfo.normal) * (1.0f - gameConfig.lossForce);
                pos = hitInfo.point;
                nReflec++;
                time = 0;
            }
            else
            {
                debug_points.Add(p1);
                time += res;
            }
            
            posY = p1.y;

            cont++;
        }

        Gizmos.color = Color.yellow;
        foreach (Vector3 item in debug_points)
        {
            Gizmos.DrawSphere(item, 0.3f);
        }

        Gizmos.color = Color.red;
        foreach (Vector3 item in debug_hitPoints)
        {
            Gizmos.DrawSphere(item, 0.5f);
        }
    }

}
