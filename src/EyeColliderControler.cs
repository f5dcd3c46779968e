/*
 * Tracks the Character inside this trigger and hands it to the parent's EyeController, zeroing
 * that controller's counter when a character enters or the tracked one leaves.
 */
using UnityEngine;

namespace DalmeVel
{
    class EyeColliderControler : MonoBehaviour
    {
        public Character target = null;
        public EyeController controller = null;

        void Awake()
        {
            controller = transform.parent.GetComponent<EyeController>();
        }

        void OnTriggerEnter(Collider collider) {
            Character x = collider.GetComponent<Character>();

            if (x != null)
            {
                target = x;
                controller.counter = 0;
            }
        }

        void OnTriggerExit(Collider collider)
        {
            Character x = collider.GetComponent<Character>();

            // A collider without a Character gives null, which matches when nothing is held, so
            // such an exit still zeroes the counter.
            if (x==target)
            {
                target = null;
                controller.counter = 0;
            }
        }
    }
}
