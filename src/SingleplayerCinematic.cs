/*
 * On enable, switches to the cinematic camera, shows each vehicle in the scene for 1.5 seconds,
 * then hands control back to the main camera. The coroutine places the camera above each vehicle
 * and sets a drift direction, and Update moves the camera toward the point ten units along that
 * direction every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class SingleplayerCinematic : MonoBehaviour
{
    public Camera MainCamera;
    public Camera CinematicCamera;
    private VehicleDrive[] m_vehicles;
    private Vector3 m_cameraMoveDir;

    private void OnEnable()
    {
        CinematicCamera.gameObject.SetActive(true);
        MainCamera.enabled = false;
        m_vehicles = FindObjectsOfType<VehicleDrive>();
        Debug.Log("m_vehicles: " + m_vehicles.Length);
        StartCoroutine(PlayVehicleCinematic());
    }

    IEnumerator PlayVehicleCinematic()
    {
        for (int i = 0; i < m_vehicles.Length; i++)
        {
            // Integer Random.Range excludes its maximum, so the offset is -7 to 6 on x and z and 5
            // to 7 on y.
            int x = Random.Range(-7, 7);
            int y = Random.Range(5, 8);
            int z = Random.Range(-7, 7);

            CinematicCamera.transform.position = m_vehicles[i].transform.position + new Vector3(x, y, z);
            CinematicCamera.transform.LookAt(m_vehicles[i].transform);

            // The direction depends on the vehicle's index: forward, backward, right, then left
            // for the first four, and forward again after that, each minus the camera's position
            // and normalized.
            switch (i)
            {
                case 0:
                    m_cameraMoveDir = (m_vehicles[i].transform.forward - CinematicCamera.transform.position).normalized;
                break;

                case 1:
                    m_cameraMoveDir = (-m_vehicles[i].transform.forward - CinematicCamera.transform.position).normalized;
                break;

                case 2:
                    m_cameraMoveDir = (m_vehicles[i].transform.right - CinematicCamera.transform.position).normalized;
                break;

                case 3:
                    m_cameraMoveDir = (-m_vehicles[i].transform.right - CinematicCamera.transform.position).normalized;
                break;

                default:
                    m_cameraMoveDir = (m_vehicles[i].transform.forward - CinematicCamera.transform.position).normalized;
                break;
            }

            yield return new WaitForSeconds(1.5f);
        }
        CinematicCamera.gameObject.SetActive(false);
        MainCamera.enabled = true;
    }

    private void Update()
    {
        // The step is deltaTime / 2, so the camera travels half a unit per second toward its
        // target.
        CinematicCamera.transform.position = Vector3.MoveTowards(CinematicCamera.transform.position, m_cameraMoveDir * 10f, Time.deltaTime / 2f);
    }
}
