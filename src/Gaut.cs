/*
 * Pushes its rigidbody at random: an endless coroutine applies an explosion force of 300 to 800
 * from a point just below and offset from the body, then waits 0.2 to 10 seconds before the next
 * push.
 */
using System.Collections;
using UnityEngine;

namespace ObraNex.ENA4
{
    [RequireComponent(typeof(Rigidbody))]
    public class Gaut : MonoBehaviour
    {
        Rigidbody gaut;

        void Start()
        {
            gaut = GetComponent<Rigidbody>();
            StartCoroutine(Pop());
        }

        IEnumerator Pop()
        {
            while(true)
            {
                Vector3 explosionPos = new Vector3(Random.Range(0.0f, 0.3f), 0.1f, Random.Range(0.0f, 0.3f));
                
                gaut.AddExplosionForce(Random.Range(300.0f,800.0f),gaut.gameObject.transform.position - explosionPos,0.3f,1f);
                
                yield return new WaitForSeconds(Random.Range(0.2f,10f));
            }
        }
    }
}
