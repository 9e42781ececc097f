/*
 * Removes its game object a set number of seconds after it starts.
 */
using UnityEngine;

namespace ValraTix
{
    public class ForceShieldDestroyBall : MonoBehaviour {

        public float lifetime = 5;

        void Start () {
            Destroy(gameObject, lifetime);
        }
    }
}
