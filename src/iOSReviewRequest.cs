/*
 * Component exposing a static, parameterless Request entry point.
 */
using UnityEngine;

public class iOSReviewRequest : MonoBehaviour
{
	public iOSReviewRequest()
	{
	}

	public static void Request()
	{
	}
}
