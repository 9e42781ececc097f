/*
 * Picks a distance in front of the AR camera and places PlacementCube there. Feature points come
 * from the point cloud event, or from helper raycasts when AR is unsupported and no cloud exists.
 * Each frame the helper sweeps a probe cube toward those points into a distance histogram, and the
 * histogram's most prominent distance sets the cube's pivot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;
using TMPro;

public partial class ARPlacement : MonoBehaviour 
{
    public float PlacementMaxDistance = 10.0f;
    public float PlacementPrecision = 0.01f;
    public float HistogramSmoothDist = 0.05f;
    public float PlacementCubeMaxSize = 4.0f;

    public ARSession Session;
    public ARPointCloudManager CloudManager;
    public Camera TrackedARCamera;
    public Camera ContentCamera;
    public GameObject PlacementCubeProbe;
    public GameObject PlacementCube;

    private DistHist m_distHist;
    private List<Vector3> m_featurePointsListTemp = new List<Vector3>();
    private Vector3[] m_featurePoints = new Vector3[0];

    public float m_currentChosenDist;
    private ARPlacementHelper m_helper;

    public float ScaleBoost = 1.0f;
    public List<TextMeshProUGUI> ScaleBoostTexts;

    // Use this for initialization
    void Start()
    {
        // The histogram runs from 0 to PlacementMaxDistance in PlacementPrecision-wide buckets,
        // which is 0 to 10 in steps of 0.01 with the defaults.
        m_distHist = new DistHist();
        m_distHist.DistMin = 0;
        m_distHist.DistMax = PlacementMaxDistance;
        m_distHist.BucketWidth = PlacementPrecision;

        m_helper = new ARPlacementHelper(TrackedARCamera);
    }

    private static void SetActiveSafe(GameObject go, bool state)
    {
        if(go == null)
        {
            return;
        }

        go.SetActive(state);
    }

    private void OnEnable()
    {
        SetActiveSafe(PlacementCubeProbe, true); 
        if (CloudManager)
        {
            // Subscribed on enable and removed on disable, so re-enabling does not add a second
            // handler.
            CloudManager.pointCloudUpdated += PointCloudUpdated;
        }
    }
    private void OnDisable()
    {
        SetActiveSafe(PlacementCubeProbe, false);

        if (CloudManager)
        {
            CloudManager.pointCloudUpdated -= PointCloudUpdated;
        }
    }

    void PointCloudUpdated(ARPointCloudUpdatedEventArgs updateArgs)
    {
        // The reused list is refilled with world-space points and copied, so each update replaces
        // the previous snapshot instead of adding to it.
        updateArgs.pointCloud.GetPoints(m_featurePointsListTemp, Space.World);
        m_featurePoints = m_featurePointsListTemp.ToArray();
    }

    // Update is called once per frame
    void Update()
    {
        if (Session.Supported == false)
        {
            if (CloudManager == null || CloudManager.pointCloud == null)
            {
                // Fake points are generated only when the session is unsupported and there is no
                // point cloud to listen to.
                m_featurePoints = m_helper.RaycastFakeFeaturePoints(PlacementMaxDistance);
            }
        }
        UpdatePlacementFromFeaturePoints(m_featurePoints);
    }

    void UpdatePlacementFromFeaturePoints(Vector3[] featurePoints) 
    {
        m_helper.PlaceCubeProbe(PlacementCubeProbe, PlacementCubeMaxSize);

        m_helper.SweepProbeTowardsFeaturePoints(PlacementCubeProbe, featurePoints, m_distHist, HistogramSmoothDist);
	
		m_currentChosenDist = m_distHist.ChooseFirstMostProminentDist();

        // Clamped to the maximum distance; a chosen distance of 0 or less leaves the cube where it
        // was.
        m_currentChosenDist = Mathf.Min(PlacementMaxDistance, m_currentChosenDist);
        if (m_currentChosenDist > 0)
        {
            Vector3 pivot = m_helper.CalculatePivot(m_currentChosenDist);
            m_helper.PlaceCube(PlacementCube, pivot, PlacementCubeMaxSize, ScaleBoost);
        }
    }

    public void DebugRenderDistHist()
    {
        m_distHist.DrawHistogram(ContentCamera);
        m_distHist.DrawDistOverHistogram(m_currentChosenDist, ContentCamera);
    }

    public void SetScaleBoost(float scaleBoost)
    {
        ScaleBoost = scaleBoost;
        foreach(var scaleBoostText in ScaleBoostTexts)
        {
            if(scaleBoostText != null)
            {
                // Formats with one decimal, so 2 shows as "2.0x"; null text entries are skipped.
                scaleBoostText.text = scaleBoost.ToString("0.0") + "x";
            }
        }
    }
}
