/*
 * Shows the optional TextImage when enabled, then checks every 0.5 s until the particle system has
 * stopped. When it has, it hides TextImage and either deactivates or destroys this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent (typeof (ParticleSystem))]
public class Paticle_Destroy : MonoBehaviour {
    public bool OnlyDeactivate;
    public GameObject TextImage;

    void OnEnable () {
        if (TextImage != null)
            TextImage.SetActive (true);

        // Runs again on each enable, so a pooled object that was only deactivated restarts the
        // check when it is reused.
        StartCoroutine ("CheckIfAlive");
    }

    IEnumerator CheckIfAlive () {
        while (true) {
            yield return new WaitForSeconds (0.5f);

            // Passing true also counts child particle systems, so the object waits until every
            // child has finished.
            if (!GetComponent<ParticleSystem> ().IsAlive (true)) {
                CloseTextImage ();

                if (OnlyDeactivate) {
                    gameObject.SetActive (false);
                } else {
                    GameObject.Destroy (gameObject);
                }

                break;
            }
        }
    }

    public void CloseTextImage () {
        if (TextImage != null) {
            TextImage.SetActive (false);

        }
    }
}
