/*
 * Steers an AI vehicle along a level path. PrepareTrack turns one LevelPath's child transforms
 * into an ordered node list and sets drive and turn forces from Difficulty, and Update retries it
 * while no LevelPath exists. Each physics step switches driving on, advances currentNode once the
 * vehicle is near the node, and flags the vehicle as stuck when it moves slowly. AimPos returns
 * the point to head for: a nearby ready PowerGiver ahead while no crystal is held, otherwise the
 * current node plus a random offset, with stuck time stepping the target back a node.
 */
using UnityEngine;
using System.Collections.Generic;
using Random = UnityEngine.Random;


public partial class AIControl : MonoBehaviour
{
    public SingleplayerDifficulty.Difficulty Difficulty;


    /// <summary>  To get the player's vehicle </summary>

    public GameObject LocalPlayerVehicle
    {
        get
        {
            // Unity's null check also catches a destroyed GameObject, so the lookup runs again
            // after the cached vehicle is destroyed.
            if(!m_localPlayerVehicle)
            {
                m_localPlayerVehicle = FindObjectOfType<LocalPlayerProxy>().LocalVehicle;
            }

            return m_localPlayerVehicle;
        }
    }

    public Transform PrimaryLevelPath;
    public Transform PathLocation;
    private GameObject m_localPlayerVehicle;
    private VehicleDrive m_vehicleDrive;
    private VehiclePower m_vehiclePower;
    private bool isStuck;
    private Rigidbody m_rigidBody;


    private bool canDrive = true;
    private float stuckTimerUntilNewPath;
    private float reachingNodeTimer;
    private float tryPrepareTrackTimer;
    /// <summary>
    /// Full width in degrees of the forward cone searched for power givers; half of it, 30, is the
    /// allowed deviation from straight ahead.
    /// </summary>
    private int m_powerSearchAngle = 60;

    private float m_vehicleSteepnessBeforeApplyingBonusSpeed = 45;
    /// <summary>
    /// Speed in units per second below which the vehicle counts as stuck; the 45 above is the pitch
    /// in degrees past which a stuck vehicle gets bonus drive force.
    /// </summary>
    private float m_stuckSpeedValue = 0.8f;

    /// <summary> All paths the AI has to go on </summary>
    public LevelPath[] LevelPaths;

    /// <summary> The path the AI is currently on </summary>
    public List<Transform> primaryNodes;
    private bool pathsFound;
    public int currentNode;
    public Vector3 nodeAimOffset;
    private bool m_trackIsPrepared;
    private ArcadeCollectable currentCrystalChase;
    private PowerGiver[] m_powerGivers;
    public float BonusSpeed;

    private float m_easyDriveForce = 4;
    private float m_easyTurnForce = 5;

    private float m_normalDriveForce = 5.5f;
    private float m_normalTurnForce = 6;

    private float m_hardDriveForce = 7;
    private float m_hardTurnForce = 7;


    // Use this for initialization
    public void PrepareTrack()
    {
        m_vehicleDrive = GetComponent<VehicleDrive>();
        m_vehiclePower = GetComponent<VehiclePower>();
        m_rigidBody = GetComponent<Rigidbody>();
        LevelPaths = FindObjectsOfType<LevelPath>();
        m_powerGivers = FindObjectsOfType<PowerGiver>();

        // A path assigned in the inspector wins; otherwise the first LevelPath found is used.
        if(PrimaryLevelPath == null && LevelPaths.Length >= 1)
        {
            PrimaryLevelPath = LevelPaths[0].transform;
        }

        if(PrimaryLevelPath != null)
        {
            AddPathTransforms(PrimaryLevelPath, primaryNodes);
            pathsFound = true;
        }
        else
        {
            Debug.Log("No tracks found");
            // Resetting the timer makes Update wait about another second before the next attempt.
            tryPrepareTrackTimer = 0;
            return;
        }

        SetAIDriveAndTurnForce();
        m_trackIsPrepared = true;
    }

    private void AddPathTransforms(Transform path, List<Transform> pathNodes)
    {
        // GetComponentsInChildren returns the root and all active descendants at any depth, in
        // hierarchy order, so node order follows the path's child order; the root itself is
        // skipped below.
        Transform[] pathTransforms = path.GetComponentsInChildren<Transform>();
        pathNodes.Clear();
        for(int i = 0; i < pathTransforms.Length; i++)
        {
            if(pathTransforms[i] != path.transform)
            {
                pathNodes.Add(pathTransforms[i]);
            }
        }
    }

    private void Update()
    {

        // Retries track setup while no LevelPath has been found, once the timer passes one second.
        if(LevelPaths.Length == 0)
        {
            tryPrepareTrackTimer += Time.deltaTime;
            if(tryPrepareTrackTimer > 1)
            {
                PrepareTrack();
            }
        }
    }

    private void FixedUpdate()
    {
        if(!pathsFound)
        {
            return;
        }

        if(canDrive)
        {
            m_vehicleDrive.Drive = true;
        }
        CheckWaypointDistance();

        // Stuck detection is skipped while heading for node 0, which covers the start and the
        // start of each lap.
        if(currentNode != 0)
        {
            CheckStuck();
        }
    }

    private void CheckStuck()
    {
        if(m_rigidBody.velocity.magnitude < m_stuckSpeedValue)
        {
            isStuck = true;
        }
        else
        {
            isStuck = false;
        }
    }
    public Vector3 AimPos()
    {
        DebugRender.DrawLine(transform.position, transform.position + transform.forward, Color.red);

        if(!m_trackIsPrepared)
        {
            return transform.position;
        }

        if(isStuck)
        {
            if(m_vehicleDrive)
            {
                // DeltaAngle maps the 0 to 360 euler pitch to -180..180, so 330 reads as -30 and
                // stays under the 45 degree limit; only steep tilts ramp BonusSpeed toward 2 at
                // one unit per second.
                if(Mathf.Abs(Mathf.DeltaAngle(0, transform.localEulerAngles.x)) > m_vehicleSteepnessBeforeApplyingBonusSpeed)
                {
                    BonusSpeed = Mathf.MoveTowards(BonusSpeed, 2, Time.deltaTime);
                }
                else
                {
                    BonusSpeed = 0;
                }
                m_vehicleDrive.BonusDriveForce = BonusSpeed;
            }

            stuckTimerUntilNewPath += Time.deltaTime;
            // Each full second of stuck time aims one node back, never below node 0.
            if(stuckTimerUntilNewPath > 1 && currentNode > 0)
            {
                currentNode--;
                stuckTimerUntilNewPath = 0;
            }
        }
        if(m_powerGivers.Length > 0 && m_vehiclePower.PowerCrystalGathered < 1)
        {
            for(int i = 0; i < m_powerGivers.Length; i++)
            {
                if(m_powerGivers[i].CurrentReadyState != PowerGiver.WroomState.Depleted)
                {
                    // The vector points from the giver to the vehicle, so an angle near 180 to
                    // forward means the giver lies ahead; with the 60 degree cone this accepts
                    // angles above 150, and the first giver in array order within 7 units is
                    // returned.
                    Vector3 direction = transform.position - m_powerGivers[i].transform.position;
                    float angle = Vector3.Angle(transform.forward, direction);
                    int halfAngle = m_powerSearchAngle / 2;
                    if(Mathf.Abs(angle) > 180 - halfAngle && Mathf.Abs(angle) < 180 + halfAngle)
                    {
                        float dist = Vector3.Distance(transform.position, m_powerGivers[i].transform.position);
                        if(dist < 7)
                        {
                            return m_powerGivers[i].transform.position;
                        }

                    }
                }

            }

        }
        // Assumes primaryNodes is non-empty; the offset is rolled again each time a node is
        // reached.
        Vector3 targetPos = primaryNodes[currentNode].position + nodeAimOffset;
        if(PathLocation)

        {
            PathLocation.transform.position = targetPos;
        }

        return targetPos;
    }

    private void CheckWaypointDistance()
    {
        // Within 4 units the node counts as reached: a new offset is rolled and the index
        // advances, wrapping from the last node to 0, so with 10 nodes node 9 leads back to node
        // 0.
        if(Vector3.Distance(transform.position, primaryNodes[currentNode].position) < 4f)
        {
            SetAINodeAimOffset();

            reachingNodeTimer = 0;
            if(currentNode == primaryNodes.Count - 1)
            {
                currentNode = 0;
            }
            else
            {
                currentNode++;
            }
        }
    }

    public void SetAINodeAimOffset()
    {
        float x = 0, z = 0;
        // Hard, or any other value, leaves nodeAimOffset unchanged.
        switch(Difficulty)
        {
            case SingleplayerDifficulty.Difficulty.Easy:
                x = Random.Range(-1f, 1f);
                z = Random.Range(-1f, 1f);
                nodeAimOffset = new Vector3(x, 0, z);
                break;
            case SingleplayerDifficulty.Difficulty.Normal:
                x = Random.Range(-0.5f, 0.5f);
                z = Random.Range(-0.5f, 0.5f);
                nodeAimOffset = new Vector3(x, 0, z);
                break;
        }

    }

    public void SetAIDriveAndTurnForce()
    {
        // Needs m_vehicleDrive, which PrepareTrack fetches first; values outside the three cases
        // leave the forces as they were.
        switch(Difficulty)
        {
            case SingleplayerDifficulty.Difficulty.Easy:
                m_vehicleDrive.DriveForce = m_easyDriveForce;
                m_vehicleDrive.TurnForce = m_easyTurnForce;
                break;
            case SingleplayerDifficulty.Difficulty.Normal:
                m_vehicleDrive.DriveForce = m_normalDriveForce;
                m_vehicleDrive.TurnForce = m_normalTurnForce;
                break;
            case SingleplayerDifficulty.Difficulty.Hard:
                m_vehicleDrive.DriveForce = m_hardDriveForce;
                m_vehicleDrive.TurnForce = m_hardTurnForce;
                break;
        }
    }

}
