/*
 * Tracks a vehicle's progress around a closed loop of path nodes, plus its checkpoints and laps.
 * Start sums segment lengths, including the closing segment from the last node back to the first,
 * into TotalTrackDist. Each Update, CalculateProgress moves the nearest point along segments near
 * CurrentIndex and turns the distance traversed into a share of the loop. ProcessCheckpoint
 * accepts checkpoints only in order, counts a lap at a finish checkpoint and calls Finish once the
 * needed laps are done. Trigger contacts store the last touched checkpoint as
 * CheckpointSpawnPoint.
 */
using UnityEngine;
using System;

public partial class VehicleLapProgress : MonoBehaviour
{
	public float FinalLapProgress;
	public int CurrentLapIndex;
	public int CurrentRacePosition;
	public bool FinishedRace = false;

	public LevelPath ProgressPath;
	public Transform[] ProgressNodes;
	public int CurrentIndex;
	public float TotalTrackDist;
	public float TraversedTrackDist;
	public float DistMax = 10.0f;
	public Vector3 CurrentNearestPoint;

	private CheckpointManager m_checkpointManager;

	// Checkpoints

	public int ActiveCheckpointIndex;

	public Transform StartSpawnPoint;
	public Transform CheckpointSpawnPoint;

	VehicleDrive Drive {
		get
		{
			return GetComponent<VehicleDrive>();
		}
	}

	public QuickplaySlot Slot { get { return QuickplaySlot.GetMatchSlot(this); } }
	LocalPlayerProxy SceneProxy { get { return Drive.SceneProxy; } }

	float raceTime
	{
		get
		{
			return SceneProxy.LocalRaceTime.RaceElapsedTime;
		}
	}

	void Start()
	{	
		CurrentLapIndex = 1;
		ActiveCheckpointIndex = 1;
		m_checkpointManager = GameObject.FindObjectOfType<CheckpointManager>();
		FinalLapProgress = 0.0f;

		ProgressPath = GameObject.FindObjectOfType<LevelPath>();
		if( ProgressPath )
		{
			ProgressNodes = ProgressPath.Nodes;

    	   for (int i=0; i < ProgressNodes.Length; i++)
    	   {
    	   	  float nodeDistance = 0.0f;
    	   	  if( i+1 < ProgressNodes.Length )
    	   	  {
    	   	  	nodeDistance = Vector3.Distance(ProgressNodes[i].position, ProgressNodes[i+1].position);
    	   	  }
    	   	  else 
    	   	  {
    	   	  	// The last node pairs with node 0, so TotalTrackDist measures the whole closed
    	   	  	// loop.
    	   	  	nodeDistance = Vector3.Distance(ProgressNodes[ProgressNodes.Length-1].position, ProgressNodes[0].position);
    	   	  }

			  TotalTrackDist += nodeDistance;
    	   }

		}
	}
	
	void Update()
	{
		if( !ProgressPath )
			return;

		FinalLapProgress = CalculateProgress();

		if( Drive.IsLocalOrSinglePlayer )
		{
			if( m_checkpointManager )
				m_checkpointManager.LocalPlayerCheckpointIndex = ActiveCheckpointIndex;
		}
	}

	/// <summary>
	/// Segments before CurrentIndex add their full length, the segment at CurrentIndex adds the
	/// distance from its start node to the nearest point, and later ones add nothing. For example,
	/// with three segments of 10, CurrentIndex 1 and the nearest point 4 along that segment,
	/// progress is 14/30, about 0.47.
	/// </summary>
	float CalculateProgress()
	{
		TraversedTrackDist = 0.0f;

		for (int i=0; i < ProgressNodes.Length; i++)
        {
        	if( i+1 < ProgressNodes.Length )
        	{
				CheckNode(i, i+1 );	
			}
			else
			{
				CheckNode(ProgressNodes.Length-1, 0 );						
			}

			if(CurrentIndex > i)
			{
				TraversedTrackDist += Vector3.Distance(ProgressNodes[i].position, ProgressNodes[i+1].position);
			}
			else if( CurrentIndex == i )
			{
				TraversedTrackDist += Vector3.Distance(ProgressNodes[i].position, CurrentNearestPoint);
			}
        	
			Debug.DrawLine( ProgressNodes[i].position, ProgressNodes[i].position - ProgressNodes[i].up * 100.0f, Color.red);
        }
        Debug.DrawLine( CurrentNearestPoint, CurrentNearestPoint - transform.up * 100.0f, Color.green);
       
        return TraversedTrackDist/TotalTrackDist;
	}

	void CheckNode(int startNodeIndex, int endNodeIndex )
	{
		// Only segments starting at CurrentIndex or CurrentIndex+1 are tested, so the index never
		// moves backward here. Because the loop runs in ascending order, an advance within one
		// pass lets later iterations test the following segment.
		if( startNodeIndex < CurrentIndex+2 && startNodeIndex > CurrentIndex-1 )
		{
			Vector3 startNode = ProgressNodes[startNodeIndex].position;
			Vector3 endNode = ProgressNodes[endNodeIndex].position;

			var closestPnt = ClosestPoint(startNode, endNode, transform.position);
			
			var currentDist = Vector3.Distance(transform.position, closestPnt);
			
		    Debug.DrawLine(startNode, closestPnt, Color.green);
		    Debug.DrawLine(endNode, closestPnt, Color.green);
			Debug.DrawLine(startNode, startNode - Vector3.up * 100.0f, Color.blue);
			Debug.DrawLine( endNode, endNode - Vector3.up * 100.0f, Color.blue);

			var pastDist = Vector3.Distance(transform.position, CurrentNearestPoint);
			// A candidate replaces the stored point only if it is closer to the vehicle than the
			// stored nearest point is now.
			if( currentDist < pastDist )
			{
				CurrentIndex = startNodeIndex;
				CurrentNearestPoint = closestPnt;
			}
		}
	}
	
    /// <summary>
    /// Projects the point onto the segment with t = (point-start)·(end-start)/|end-start|², clamped
    /// to 0..1. Near-zero-length segments return the start node. For example, start (0,0,0), end
    /// (10,0,0) and point (4,3,0) give dot -40 and t 0.4, returning (4,0,0).
    /// </summary>
    private Vector3 ClosestPoint(Vector3 startNode, Vector3 endNode, Vector3 point) 
    {
	    var startEnd = endNode - startNode;
	    float magnitude = startEnd.sqrMagnitude;
	  
	    if(magnitude < 0.001f)
	       return startNode;
	       
	    float dot = Vector3.Dot(startEnd, startNode - point);
	    var  t = -dot / magnitude;

		var q = startNode + Mathf.Clamp01(t) * startEnd;

	    return q;
	 }

	public void ProcessCheckpoint( Checkpoint checkpoint )
	{
		// After finishing, whether locally or in the match slot, checkpoints are ignored.
		if( FinishedRace || (Slot && Slot.FinishedRace) )
			 return;

		// Checkpoints out of order are ignored, so skipping one stalls progress until it is
		// passed.
		if( checkpoint.Index != ActiveCheckpointIndex )
			return;
	
		// Wraps by the checkpoint count; with 4 checkpoints the sequence goes 3 to 0, then 0 to 1.
		// Landing on 1 resets FinalLapProgress.
		ActiveCheckpointIndex = (ActiveCheckpointIndex+1)%checkpoint.Manager.Checkpoints.Count;

		if( ActiveCheckpointIndex == 1 )
		{
			FinalLapProgress = 0;
		}

		if( checkpoint.IsFinish && SceneProxy )
		{
			int lapsNeeded = SceneProxy.ActiveLapAndPosition.LapsNeededToFinish;

			// On the last needed lap the race ends; otherwise the path index restarts at 0 and the
			// lap counter rises, updating the lap text only for the local or single player.
			if( CurrentLapIndex == lapsNeeded )
			{
				Finish();
			}
			else
			{
				CurrentIndex = 0;
				CurrentLapIndex++;
			
				if ( Drive.IsLocalOrSinglePlayer ) 
				{
					SceneProxy.ActiveLapAndPosition.WriteLapText(CurrentLapIndex);
				}
			}
		}
	}

	public void Finish ()
	{
		FinishedRace = true;
		
		// A local or single-player slot signals the network manager; anything else reports to a
		// SingleplayerRaceManager if one is present.
		if( Slot && Slot.IsLocalOrSinglePlayer )
		{
			SceneProxy.NetMan.SignalFinishedRace();		
		}
		else
		{
			SingleplayerRaceManager singleplayerRaceMgr = GameObject.FindObjectOfType<SingleplayerRaceManager>();
			if ( singleplayerRaceMgr )
			{
				 singleplayerRaceMgr.SignalFinish(gameObject);
			}
		}
	}

	void OnTriggerEnter(Collider other)
	{
		Checkpoint checkpoint = other.GetComponent<Checkpoint>();
		
		if(checkpoint != null )
		{
			CheckpointSpawnPoint = checkpoint.transform;
		}
	}
}
