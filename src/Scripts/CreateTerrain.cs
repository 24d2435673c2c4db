using UnityEngine;

public class CreateTerrain : MonoBehaviour
{
    public GameObject[] terrains;
    public int localCopy;

    GameObject currentTerrain;

    //replaces the terrain in the scene by a new instance of terrain n
    public void LoadNewTerrain(int n)
    {
        if (currentTerrain != null)
            Destroy(currentTerrain);
        currentTerrain = Instantiate(terrains[n], Vector3.zero, Quaternion.identity);
        localCopy = n;
    }
}
