/*
 * On each Fire1 press, spawns a bullet rigidbody here, turns it toward the mouse point and
 * launches it with a single forward force.
 */
using UnityEngine;

namespace ValraTix
{
    public class ForceShieldShootBall : MonoBehaviour {

        public Rigidbody bullet;
        public Transform origshoot;
        public float speed = 1000f;
        float distance = 10;

        void Update()
        {   
            if (Input.GetButtonDown("Fire1"))
            {
                Vector3 mousePosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, distance);
                // The z of 10 is the depth from the camera, so the aim point lies 10 units out.
                mousePosition = Camera.main.ScreenToWorldPoint(mousePosition);
                Rigidbody instantiatedProjectile =  Instantiate(bullet, transform.position, Quaternion.identity);
                instantiatedProjectile.transform.LookAt(mousePosition);
                instantiatedProjectile.AddForce(instantiatedProjectile.transform.forward * speed);
            }
        }
    }
}
