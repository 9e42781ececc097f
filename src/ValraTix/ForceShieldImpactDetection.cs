/*
 * Passes collision hits to this renderer's material: each contact sets the hit point in the
 * object's local space and restarts a timer, which Update counts down to zero and sends to the
 * shader every frame.
 */
using UnityEngine;

namespace ValraTix
{
    public class ForceShieldImpactDetection : MonoBehaviour {

        float hitTime = 0;
        Material mat;

        // Use this for initialization
        void Start () {
            mat = GetComponent<Renderer>().material;
        }
	
        // Update is called once per frame
        void Update () {
            if (hitTime > 0)
            {
                // Counted in milliseconds, so the 500 set on impact lasts half a second.
                hitTime -= Time.deltaTime*1000;
                if (hitTime < 0) hitTime = 0;
                mat.SetFloat("_HitTime", hitTime);
            }
        }
        private void OnCollisionEnter(Collision collision)
        {
            foreach (ContactPoint contact in collision.contacts)
            {
                mat.SetVector("_HitPosition", transform.InverseTransformPoint(contact.point));
                hitTime = 500;
                mat.SetFloat("_HitTime", hitTime);
            }
        }
    }
}
