/*
 * Component exposing a static, parameterless Request entry point.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class iOSReviewRequest : MonoBehaviour
{
	public iOSReviewRequest()
	{
	}

	[DllImport("__Internal")]
	static extern void _RequestReview();

	public static void Request()
	{
		_RequestReview();
	}
}
