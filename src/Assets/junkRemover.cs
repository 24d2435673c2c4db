using UnityEngine;

public class junkRemover : MonoBehaviour {

    void OnCollisionEnter(Collision col){
        Destroy(col.gameObject); //used to automatically get rid of the junk i tossed around
    }
}
