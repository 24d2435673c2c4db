/*
 * Scrolls the object's main texture sideways by an ever-growing offset on each physics step.
 */
using UnityEngine;

public class waterAnimation : MonoBehaviour {

  public float scrollSpeed = 0.5f;
  public Renderer rend;
  public float offset;
	// Use this for initialization
	void Start () {
    rend = GetComponent<Renderer>();
  }

  void FixedUpdate () {
    // The rate swings between 0.05 and 0.15 per second and repeats every 3π seconds.
    offset += (0.05f + Mathf.Abs(Mathf.Cos(Time.time/3)/10))*Time.deltaTime;
    rend.material.SetTextureOffset("_MainTex", new Vector2(offset, 0));
  }
}
