/*
 * Turns a group of eye transforms toward a nearby character, or lets them drift toward random
 * points when there is none. Awake collects every child named "eye" under stack and schedules
 * generatePoints, which refills one random point per eye. Each Update takes the zone's character
 * unless counter equals stare. With no character it falls back to an overlap-box search and a
 * random pick. It then aims every eye at the target or blends each eye toward the point at its own
 * index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalmeVel
{
    class EyeController : MonoBehaviour
    {
        List<Transform> eyes = new List<Transform>();
        public GameObject stack = null;
        public GameObject zone = null;
        public Character target;
        EyeColliderControler targetCollider = null;
        List<Character> targetList = new List<Character>();
        public float speed = 10f;
        public float stare = 40f;
        /// <summary>
        /// Compared by exact equality with stare in Update; the zone's EyeColliderControler sets it
        /// to zero on enter and exit.
        /// </summary>
        public float counter = 0;

        List<Vector3> generatedPoints = new List<Vector3>();

        void Awake()
        {
            if (stack==null)
            {
                Debug.LogWarning("No stack of eyes found");
            }
            else
            {
                // Reached only when stack is set, and needs zone set too; setupJar assigns both.
                targetCollider = zone.GetComponent<EyeColliderControler>();
                // GetComponentsInChildren includes the stack's own transform, so it too is kept if
                // named eye.
                Transform[] list = stack.GetComponentsInChildren<Transform>();

                foreach (Transform item in list)
                {
                    if (item.name=="eye")
                    {
                        eyes.Add(item);
                    }
                }

                // First refill after one second, then every five; before that Update moves no eyes
                // when there is no target.
                InvokeRepeating("generatePoints", 1f, 5f);
            }
        }

        void OnTriggerEnter(Collider collider)
        {
            Character x = collider.GetComponent<Character>();

            if (x != null)
            {
                target = x;
            }
        }
        void OnTriggerExit(Collider collider)
        {
            Character x = collider.GetComponent<Character>();

            if (x == target)
            {
                target = null;
            }
        }

        void searchTarget()
        {
            List<Character> found = new List<Character>();
            // Half-extents are half the local scale, so a scale of (4, 2, 4) tests a 4 by 2 by 4
            // box with no rotation.
            Collider[] hits = Physics.OverlapBox(gameObject.transform.position, transform.localScale / 2, Quaternion.identity);
            for (int i = 0; i < hits.Length; i++)
            {
                Character character = hits[i].GetComponent<Character>();
                if (character != null)
                {
                    UnityEngine.Debug.Log("Hit : " + hits[i].name + i);
                    found.Add(character);
                }
            }
            // The list is replaced each call, so an empty search clears the old candidates.
            targetList = found;
        }

        void generatePoints()
        {
            generatedPoints.Clear();
            foreach (Transform item in eyes)
            {
                generatedPoints.Add(GetRandomPoint());
            }
        }

        void checkForTarget()
        {
            // The integer Random.Range excludes its upper bound, so the index stays in range; with
            // no candidates target stays null.
            if (targetList.Count>1)
            {
                int index = UnityEngine.Random.Range(0, targetList.Count);
                target = targetList[index];
            }

            if (targetList.Count==1)
            {
                target = targetList[0];
            }
        }

        void Update()
        {
            if (stare==counter)
            {
                target = null;
            }
            else
            {
                // The zone's current character replaces any target set by this object's own
                // trigger callbacks.
                target = targetCollider.target;
            }

            if (target == null)
            {
               searchTarget();
               checkForTarget();
            }

            if (target != null)
            {
                foreach (Transform item in eyes)
                {
                    LookAtTarget(item);
                }
            }
            else
            {
                // Waits until one point exists per eye, for example three points for three eyes.
                if (generatedPoints.Count == eyes.Count)
                {
                    int index = 0;
                    foreach (Transform item in eyes)
                    {
                        EyeLookAt(item, generatedPoints[index]);
                        index++;
                    }
                }
            }
        }

        void LookAtTarget(Transform eye)
        {
            Vector3 tempTarget;
            // Aims one unit above the character's transform position.
            tempTarget = new Vector3(target.transform.position.x, target.transform.position.y+1f, target.transform.position.z);
            eye.LookAt(tempTarget);
        }

        void EyeLookAt(Transform eye, Vector3 point)
        {
            // FromToRotation turns from world forward, so the result is the absolute rotation
            // that faces the point, blended toward each frame.
            Vector3 direction = point - eye.position;
            Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, direction);

            // With speed 10 and a 0.016 s frame each eye covers about 16% of the remaining turn;
            // Lerp clamps at 1, so frames of 0.1 s or longer snap it.
            eye.rotation = Quaternion.Lerp(eye.rotation, rotation, speed * Time.deltaTime);
        }

        Vector3 GetRandomPoint()
        {
            // Each axis is offset separately by up to ten units, giving a 20-unit cube around this
            // object.
            float x = transform.position.x + UnityEngine.Random.Range(-10f, 10f);
            float y = transform.position.y + UnityEngine.Random.Range(-10f, 10f);
            float z = transform.position.z + UnityEngine.Random.Range(-10f, 10f);
            return new Vector3(x,y,z);
        }
    }
}
