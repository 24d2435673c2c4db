/*
 * A Unity component that lets the player build a structure of blocks on a one-unit grid and then
 * turn it into a destructible physics scene. In edit mode, Update aims a marker from the screen
 * centre. A right-button drag fills a box of empty cells and a left-button drag removes the blocks
 * in a box, and each drag records one step in a 15-slot undo ring that the Z key plays back.
 * block_array, shape_array and material_array are parallel slot arrays sized in Start to the block
 * limit, and building, undo, saving, loading and physics setup all share them. enablePhysics adds
 * colliders, rigidbodies and joints, then sets isPhysx so Update switches to throwing objects and
 * slow motion; clearMap resets everything and runs first in both load methods.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using UnityEngine.UI;
using System;

public class Instantiation : MonoBehaviour {

		/// <summary>
		/// Reach of the probe rays in enablePhysics: a neighbour's collider must lie within this
		/// distance of a block's position for a joint to form.
		/// </summary>
		public float joint_distance = 0.55f;
		public GameObject[] shapesToSpawnHolder;
		/// <summary>
		/// Maps the shape selection made with keys 1 to 5 to an index in shapesToSpawnHolder;
		/// shape_array, undo entries and saved maps store that prefab index, not the selection.
		/// </summary>
		public int[] shapesToSpawnArray;
		public int shapeToSpawnSelected;
		public Material[] materialToSpawnArray;
		/// <summary>
		/// Changed by the scroll wheel and kept within the bounds of materialToSpawnArray.
		/// </summary>
		public int materialToSpawnSelected;

		public GameObject Marker;
		public GameObject ObjectThrow;
		public GameObject bombThrow;

		/// <summary>
		/// Y rotation of the marker, raised by 90 with R and reset to 0 by shape keys; new blocks
		/// copy the marker's rotation.
		/// </summary>
		public int rot_offset;
		/// <summary>
		/// False while editing, true once enablePhysics has finished; Update branches on it and
		/// saving is skipped while it is true.
		/// </summary>
		public bool isPhysx;

		/// <summary>
		/// Entry count of each undo step; a count of 0 makes Z do nothing for that step.
		/// </summary>
		public int[] undo_counter = new int[15];
		/// <summary>
		/// Undo ring of 15 steps, each with up to 500 entries of 8 ints: [0] is 0 for a placed
		/// block and 1 for a removed one, [1] the slot, then shape, x, y, z, child Y angle and
		/// material, which are only needed to rebuild removed blocks.
		/// </summary>
		int[,,] undo_array = new int[15, 500, 8];

		//Main session info
		Rigidbody rigBody;
		/// <summary>
		/// Block limit read from the settings object; it sizes the three slot arrays, so it must be
		/// set before Start allocates them.
		/// </summary>
		public int maxCounter;
		/// <summary>
		/// Slot i holds a block's root object, with its material index and prefab index at the same
		/// i in the next two arrays; a null slot is free. get_count counts occupied slots.
		/// </summary>
		GameObject[] block_array;
		int[] material_array;
		int[] shape_array;
		public int empty_spot, get_count;
		/// <summary>
		/// Blocks changed by the current drag; each drag stops at 500 so that its step fits in
		/// undo_array.
		/// </summary>
		int test_counter;

		//Undo Variables
		public int undo_index, index;

		//scene files
		string[] loadSave;
		/// <summary>
		/// A map's text lines: [0] terrain value, [1] block count, then one line per block holding
		/// "ordinal x y z angle material shape".
		/// </summary>
		string[] split;
		/// <summary>
		/// Set false by any edit or undo and true after a load or save.
		/// </summary>
		public bool mapChangesSaved;

		//Drag Fill Variables
		Vector3 hitPosStart;
		Vector3 hitPosEnd;
		/// <summary>
		/// genStart and genEnd are the per-axis minimum and maximum corners of the dragged box.
		/// </summary>
		Vector3 genStart;
		Vector3 genEnd;
		/// <summary>
		/// True only when the marker sits on a valid surface this frame; drags neither start nor
		/// finish without it.
		/// </summary>
		bool checkHit;

		public AudioSource effect;
		/// <summary>
		/// Copy of GameMenu.isPaused; any nonzero value blocks editing and throwing.
		/// </summary>
		public int getPaused;
		public GameMenu gameMenu;

		public GameObject SettingsTransfer;
		/// <summary>
		/// Chooses 2 solver iterations instead of 7 and, in enablePhysics, world-anchored joints
		/// instead of joints between neighbours.
		/// </summary>
		public bool experimentalPhysics;
		bool slowMotion;

		// Use this for initialization
		void Start(){
			// Requires an object tagged SettingsTransfer carrying a SettingsTransfer component.
			SettingsTransfer = GameObject.FindGameObjectWithTag("SettingsTransfer");
			maxCounter = SettingsTransfer.GetComponent<SettingsTransfer>().settings.block_limit;
			experimentalPhysics = SettingsTransfer.GetComponent<SettingsTransfer>().settings.experimental_physics;

			slowMotion = false;

			// The same solver rule is applied again in Update and clearMap, so those places must
			// stay in step with it.
			if(experimentalPhysics==false){
				Physics.defaultSolverIterations = 7;	
			}else{
				Physics.defaultSolverIterations = 2;
			}

			//Main Declarations
			block_array = new GameObject[maxCounter];
			shape_array = new int[maxCounter];
			material_array = new int[maxCounter];

		}

		void Update(){
			if(isPhysx==false){
				RaycastHit rayHit;
				// Ray from the centre of the viewport, reaching at most 250 units.
				Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
				Physics.Raycast(ray, out rayHit, 250);

				if (Physics.Raycast (ray, out rayHit, 250)) {
					// Hits on objects positioned at or below y = -25 count as misses, and the
					// marker is parked at the origin.
					if (rayHit.transform.position.y > -25) {
						checkHit = true;
						// On near-vertical faces the hit point is pushed 0.75 along the horizontal
						// normal before rounding, so the marker lands in the cell in front of the
						// face: a hit at x = 2.5 with normal +x gives 3.25, which rounds to 3.
						if(rayHit.normal.y<0.1f){
							Marker.transform.position = new Vector3(Mathf.Round (rayHit.point.x+rayHit.normal.x*.75f), Mathf.Round (rayHit.point.y), Mathf.Round (rayHit.point.z+rayHit.normal.z*.75f));	
						}else{
							Marker.transform.position = new Vector3(Mathf.Round (rayHit.point.x), Mathf.Round (rayHit.point.y), Mathf.Round (rayHit.point.z));	
						}
					} else {
						checkHit = false;
						Marker.transform.position = new Vector3(0, 0, 0);
					}
				} else {
					checkHit = false;
					Marker.transform.position = new Vector3(0, 0, 0);
				}

				//Fill With 
				if (Input.GetMouseButtonDown(1) && checkHit && getPaused==0) {
					hitPosStart = Marker.transform.position;
				}
				if (Input.GetMouseButtonUp (1) && checkHit && getPaused==0) {
					hitPosEnd = Marker.transform.position;
					genStart = new Vector3 (0, 0, 0);
					genEnd = new Vector3 (0, 0, 0);

					// Builds the box from per-axis minimum and maximum: dragging from (3,0,5) to
					// (1,2,5) gives genStart (1,0,5) and genEnd (3,2,5).
					genStart += new Vector3 (Mathf.Min (hitPosStart.x, hitPosEnd.x), 0, 0);
					genEnd += new Vector3 (Mathf.Max (hitPosStart.x, hitPosEnd.x), 0, 0);
					genStart += new Vector3 (0, Mathf.Min (hitPosStart.y, hitPosEnd.y), 0);
					genEnd += new Vector3 (0, Mathf.Max (hitPosStart.y, hitPosEnd.y), 0);
					genStart += new Vector3 (0, 0, Mathf.Min (hitPosStart.z, hitPosEnd.z));
					genEnd += new Vector3 (0, 0, Mathf.Max (hitPosStart.z, hitPosEnd.z));

					for(float u = Mathf.Round(genStart.x); u <= Mathf.Round(genEnd.x); u++){
						if(test_counter>=500)break;
						for(float o = Mathf.Round(genStart.z); o <= Mathf.Round(genEnd.z); o++){
							if(test_counter>=500)break;
							for(float c = Mathf.Floor(genStart.y); c <= Mathf.Floor(genEnd.y); c++){
								if(test_counter>=500)break;
								// A one-unit downward ray from c+1 to c that hits nothing marks
								// the cell as empty; placement also stops once get_count reaches
								// maxCounter.
								Ray gen_ray = new Ray(new Vector3(u, c+1, o), -Vector3.up);
								if(Physics.Raycast (gen_ray, 1) == false && get_count < maxCounter){
									// Takes the first free slot, so freed slots are reused before
									// higher ones.
									for (int i = 0; i <= maxCounter; i++) {
										if (block_array [i] == null) {
											empty_spot = i;
											break;
										}
									}
									// The block gets the selected prefab and material, with its
									// child rotation copied from the marker; the entry records
									// only its slot, which is all undo needs to remove it.
									block_array [empty_spot] = Instantiate (shapesToSpawnHolder[shapesToSpawnArray[shapeToSpawnSelected]], new Vector3 (u, c, o), Quaternion.identity);
									block_array [empty_spot].transform.GetChild(0).GetComponent<MeshRenderer> ().material = materialToSpawnArray[materialToSpawnSelected];
									block_array [empty_spot].transform.GetChild(0).transform.eulerAngles = Marker.transform.eulerAngles;
									material_array [empty_spot] = materialToSpawnSelected;
									shape_array [empty_spot] = shapesToSpawnArray[shapeToSpawnSelected];

									undo_array [undo_index, index, 0] = 0;
									undo_array [undo_index, index, 1] = empty_spot;
									index++;
									get_count++;
									test_counter++;
								}
							}
						}
					}
					// The map is marked unsaved only if something was placed, though the sound
					// plays either way.
					if (test_counter > 0) mapChangesSaved = false;
					test_counter = 0;

					// Closes the step. undo_index then wraps from 14 back to 0, so the 16th drag
					// overwrites the oldest step.
					undo_counter [undo_index] = index;
					index = 0;

					if (undo_index == undo_counter.Length - 1) {
						undo_index = 0;
					} else {
						undo_index++;
					}

					effect.Play ();
				}

				if (Input.GetMouseButtonDown (0) && checkHit && getPaused==0) {
					// The corner comes from the parent of the hit object, so the object under the
					// cursor must have a parent.
					hitPosStart = rayHit.transform.parent.position;
				}
				if (Input.GetMouseButtonUp (0) && checkHit && getPaused==0) {
					hitPosEnd = rayHit.transform.parent.position;
					genStart = new Vector3 (0, 0, 0);
					genEnd = new Vector3 (0, 0, 0);

					genStart += new Vector3 (Mathf.Min (hitPosStart.x, hitPosEnd.x), 0, 0);
					genEnd += new Vector3 (Mathf.Max (hitPosStart.x, hitPosEnd.x), 0, 0);
					genStart += new Vector3 (0, Mathf.Min (hitPosStart.y, hitPosEnd.y), 0);
					genEnd += new Vector3 (0, Mathf.Max (hitPosStart.y, hitPosEnd.y), 0);
					genStart += new Vector3 (0, 0, Mathf.Min (hitPosStart.z, hitPosEnd.z));
					genEnd += new Vector3 (0, 0, Mathf.Max (hitPosStart.z, hitPosEnd.z));

					// Clears the step count first, so the step starts empty even if the box holds
					// no blocks.
					undo_counter [undo_index] = 0;

					for(float u = Mathf.Round(genStart.x); u <= Mathf.Round(genEnd.x); u++){
						if(test_counter>=500)break;
						for(float o = Mathf.Round(genStart.z); o <= Mathf.Round(genEnd.z); o++){
							if(test_counter>=500)break;
							for(float c = Mathf.Floor(genStart.y); c <= Mathf.Floor(genEnd.y); c++){
								if(test_counter>=500)break;
								Ray gen_ray = new Ray(new Vector3(u, c+1, o), -Vector3.up);
								// The downward ray must hit within one unit; its hit's parent is
								// then matched against the slots to find the block, and the loop
								// breaks after the first match.
								if(Physics.Raycast (gen_ray, out rayHit) && rayHit.distance<1){
									for (int i = 0; i < maxCounter; i++) {
										if (block_array[i] != null && block_array[i].gameObject == rayHit.transform.parent.gameObject) {
											undo_array [undo_index, index, 0] = 1;
											undo_array [undo_index, index, 1] = i;
											undo_array [undo_index, index, 2] = shape_array[i];
											// The full state is saved before Destroy so undo can
											// rebuild the block in the same slot; the casts
											// truncate the position, which holds integer grid
											// values when blocks come from the marker or a loaded
											// map.
											undo_array [undo_index, index, 3] = (int)block_array[i].transform.position.x;
											undo_array [undo_index, index, 4] = (int)block_array[i].transform.position.y;
											undo_array [undo_index, index, 5] = (int)block_array[i].transform.position.z;
											undo_array [undo_index, index, 6] = (int)block_array[i].transform.GetChild(0).transform.eulerAngles.y;
											undo_array [undo_index, index, 7] = material_array[i];

											Destroy (block_array[i]);
											block_array [i] = null;

											index++;
											get_count--;
											test_counter++;
											break;
										}
									}
								}
							}
						}
					}

					if (test_counter > 0) mapChangesSaved = false;
					test_counter = 0;

					undo_counter [undo_index] = index;
					index = 0;

					if (undo_index == undo_counter.Length - 1) {
						undo_index = 0;
					} else {
						undo_index++;
					}
				}

				//Undo With Z key 
				if (Input.GetKeyDown (KeyCode.Z) && getPaused==0) {
					// Steps the ring back with wraparound (0 becomes 14) and replays that step:
					// type 0 entries destroy the placed block and type 1 entries recreate the
					// removed one.
					if (undo_index == 0) {
						undo_index = undo_counter.Length - 1;
					} else {
						undo_index--;
					}

					for (int i = 0; i < undo_counter [undo_index]; i++) {
						if (undo_array [undo_index, i, 0] == 0) {
							//Remove
							Destroy (block_array [undo_array [undo_index, i, 1]]);
							block_array [undo_array [undo_index, i, 1]] = null;
							get_count--;
						} else {
							//Create
							block_array [undo_array [undo_index, i, 1]] = Instantiate (shapesToSpawnHolder[undo_array [undo_index, i, 2]], new Vector3 (undo_array [undo_index, i, 3], undo_array [undo_index, i, 4], undo_array [undo_index, i, 5]), Quaternion.identity);
							block_array [undo_array [undo_index, i, 1]].transform.GetChild(0).GetComponent<MeshRenderer> ().material = materialToSpawnArray[undo_array [undo_index, i, 7]];
							// The X angle is fixed at 270, the same value the marker uses.
							block_array [undo_array [undo_index, i, 1]].transform.GetChild(0).transform.eulerAngles = new Vector3(270,undo_array [undo_index, i, 6],0);
							material_array [undo_array [undo_index, i, 1]] = undo_array [undo_index, i, 7];
							shape_array [undo_array [undo_index, i, 1]] = undo_array [undo_index, i, 2];
							get_count++;
						}
					}
					mapChangesSaved = false;
					// Zeroing the count spends the step, so the next Z moves further back. The
					// next drag writes this slot, since undo_index now points at it.
					undo_counter [undo_index] = 0;
				}

				//Shape Selection
				if (Input.GetKeyDown (KeyCode.Alpha1)) {
					rot_offset = 0;
					shapeToSpawnSelected = 0;
					Marker.transform.eulerAngles = new Vector3(270, rot_offset, 0);
				}
				if (Input.GetKeyDown (KeyCode.Alpha2)) {
					shapeToSpawnSelected = 1;
					rot_offset = 0;
					Marker.transform.eulerAngles = new Vector3(270, rot_offset, 0);
				}
				if (Input.GetKeyDown (KeyCode.Alpha3)) {
					shapeToSpawnSelected = 2;
					rot_offset = 0;
					Marker.transform.eulerAngles = new Vector3(270, rot_offset, 0);
				}
				if (Input.GetKeyDown (KeyCode.Alpha4)) {
					shapeToSpawnSelected = 3;
					rot_offset = 0;
				}
				if (Input.GetKeyDown (KeyCode.Alpha5)) {
					shapeToSpawnSelected = 4;
					rot_offset = 0;
					Marker.transform.eulerAngles = new Vector3(270, rot_offset, 0);
				}
				// The marker's preview mesh follows the selected prefab's shared mesh every frame.
				Marker.transform.GetChild(0).GetComponent<MeshFilter>().mesh = shapesToSpawnHolder[shapesToSpawnArray[shapeToSpawnSelected]].transform.GetChild(0).GetComponent<MeshFilter>().sharedMesh;

				//Material Selection
				if (Input.GetAxis ("Mouse ScrollWheel") != 0) {
					// Scrolling down (negative) moves to the next material and scrolling up to the
					// previous one, and neither goes past the ends.
					if (materialToSpawnSelected < materialToSpawnArray.Length - 1 && Mathf.Sign (Input.GetAxis ("Mouse ScrollWheel")) == -1) {
						materialToSpawnSelected++;
					}

					if (materialToSpawnSelected > 0 && Mathf.Sign (Input.GetAxis ("Mouse ScrollWheel")) == 1) {
						materialToSpawnSelected--;
					}
				}
				if(Input.GetKeyDown (KeyCode.R)){
					rot_offset+=90;
					Marker.transform.eulerAngles = new Vector3(270, rot_offset, 0);
				}
			}else{
				// Physics mode: the right button throws ObjectThrow with an impulse of 2000 along
				// this object's forward axis, and the left button throws a bomb with 500.
				if (Input.GetMouseButtonDown (1) && getPaused==0){
					var throwObject = Instantiate(ObjectThrow, transform.position, Quaternion.identity);
					throwObject.GetComponent<Rigidbody>().AddForce(transform.forward*2000f, ForceMode.Impulse);
				}
				if (Input.GetMouseButtonDown (0) && getPaused==0){
					var throwObject = Instantiate(bombThrow, transform.position, Quaternion.identity);
					throwObject.GetComponent<Rigidbody>().AddForce(transform.forward*500f, ForceMode.Impulse);
				}

				//Time
				getPaused = gameMenu.GetComponent<GameMenu>().isPaused;
				if(getPaused==0){
					if (Input.GetKeyDown (KeyCode.F)) {
						slowMotion = !slowMotion;
					}

					if (slowMotion == false) {
						// Time scale eases 5% of the way toward 1, or toward 0.2 in slow motion,
						// each frame. Scaling fixedDeltaTime with it keeps about 30 physics steps
						// per real second: at 0.2 the step becomes about 0.0067.
						Time.timeScale = Mathf.Lerp (Time.timeScale, 1, 0.05f);
						Time.fixedDeltaTime = 0.03333F * Time.timeScale;
						if(experimentalPhysics==false){
							Physics.defaultSolverIterations = 7;	
						}else{
							Physics.defaultSolverIterations = 2;
						}

					} else {
						Time.timeScale = Mathf.Lerp (Time.timeScale, 0.2f, 0.05f);
						Time.fixedDeltaTime = 0.03333F * Time.timeScale;
						Physics.defaultSolverIterations = 2;
					}
				}
			}
			// Refreshes the pause state read by next frame's edit input.
			getPaused = gameMenu.GetComponent<GameMenu>().isPaused;
		}

		/// <summary>
		/// Coroutine to be started with StartCoroutine. Its first pass gives every block a collider
		/// and a rigidbody so that the second pass's rays can hit each neighbour and read its
		/// rigidbody.
		/// </summary>
		public IEnumerator enablePhysics(){
			for (int i = 0; i < maxCounter; i++) {
				if (block_array [i] != null) {
					if (block_array [i].name != "shape_1_prefab(Clone)") {
						// Blocks other than shape_1 get a convex mesh collider in place of the box
						// collider, since a non-kinematic rigidbody needs a convex mesh collider.
						// DestroyImmediate removes the box collider at once rather than at frame
						// end.
						DestroyImmediate (block_array [i].transform.GetChild (0).gameObject.GetComponent<BoxCollider>());
						block_array [i].transform.GetChild (0).gameObject.AddComponent<MeshCollider> ();
						block_array [i].transform.GetChild (0).gameObject.GetComponent<MeshCollider> ().convex = true;
					}
					block_array [i].transform.GetChild (0).gameObject.AddComponent<Rigidbody> ();

					// Mass is set from the block's material.
					setMass (i);

				}
			}

			Debug.Log ("Colliders added");
			Debug.Log ("Rigidbody added");

			Marker.transform.GetChild(0).GetComponent<Renderer>().enabled = false;
			// One frame passes before the joint rays run against the new colliders.
			yield return new WaitForEndOfFrame ();

			for (int i = 0; i < maxCounter; i++) {
				if (block_array [i] != null) {
					// An experimental block gets a single FixedJoint with no connected body, which
					// fixes it to the world.
					if(experimentalPhysics==true){
						setJointStatic(i);
					}else{
						// Each of six directions is probed from the block's position. A joint to
						// the hit rigidbody forms only when the hit belongs to another block and a
						// reverse ray from the hit object's position also finds something within
						// reach. Both blocks of a pair probe each other, so a pair can be joined
						// twice.
						Ray ray_up = new Ray (block_array [i].transform.position, Vector3.up);
						RaycastHit hit;
						if (Physics.Raycast (ray_up, out hit, joint_distance)) {
							if (hit.transform.parent.gameObject != block_array [i]) {
								Ray ray_down = new Ray (hit.transform.position, Vector3.down);
								if (Physics.Raycast (ray_down, joint_distance)) {
									setJoint (i, hit);
								}
							}
						}

						Ray ray_left = new Ray (block_array [i].transform.position, Vector3.left);
						if (Physics.Raycast (ray_left, out hit, joint_distance)) {
							if (hit.transform.parent.gameObject != block_array [i]) {
								Ray ray_right = new Ray (hit.transform.position, Vector3.right);
								if (Physics.Raycast (ray_right, joint_distance)) {
									setJoint (i, hit);
								}
							}
						}

						Ray ray_down1 = new Ray (block_array [i].transform.position, Vector3.down);
						if (Physics.Raycast (ray_down1, out hit, joint_distance)) {
							if (hit.transform.parent.gameObject != block_array [i]) {
								Ray ray_up1 = new Ray (hit.transform.position, Vector3.up);
								if (Physics.Raycast (ray_up1, joint_distance)) {
									setJoint (i, hit);
								}
							}
						}

						Ray ray_back = new Ray (block_array [i].transform.position, Vector3.back);
						if (Physics.Raycast (ray_back, out hit, joint_distance)) {
							if (hit.transform.parent.gameObject != block_array [i]) {
								Ray ray_forward = new Ray (hit.transform.position, Vector3.forward);
								if (Physics.Raycast (ray_forward, joint_distance)) {
									setJoint (i, hit);
								}
							}
						}

						Ray ray_right1 = new Ray (block_array [i].transform.position, Vector3.right);
						if (Physics.Raycast (ray_right1, out hit, joint_distance)) {
							if (hit.transform.parent.gameObject != block_array [i]) {
								Ray ray_left1 = new Ray (hit.transform.position, Vector3.left);
								if (Physics.Raycast (ray_left1, joint_distance)) {
									setJoint (i, hit);
								}
							}
						}

						Ray ray_forward1 = new Ray (block_array [i].transform.position, Vector3.forward);
						if (Physics.Raycast (ray_forward1, out hit, joint_distance)) {
							if (hit.transform.parent.gameObject != block_array [i]) {
								Ray ray_back1 = new Ray (hit.transform.position, Vector3.back);
								if (Physics.Raycast (ray_back1, joint_distance)) {
									setJoint (i, hit);
								}
							}
						}
					}
				}
			}

			// Set last, so Update enters physics mode only after all joints exist.
			isPhysx = true;
		}

		/// <summary>
		/// clearMap frees every slot first. The block count is capped at maxCounter and blocks fill
		/// slots 0 upward; field 0 of each line is ignored, fields 1-3 give the position, 4 the
		/// angle, 5 the material and 6 the shape.
		/// </summary>
		public void loadMap(string name){
			clearMap ();
			loadSave = File.ReadAllLines (name);

			GetComponent<CreateTerrain>().LoadNewTerrain(int.Parse(loadSave[0]));

			get_count = Mathf.Min (int.Parse (loadSave [1]), maxCounter);
			for (int i = 2; i < get_count + 2; i++) {
				split = loadSave [i].Split (' ');
				block_array [i - 2] = Instantiate (shapesToSpawnHolder[int.Parse(split[6])], new Vector3 (int.Parse (split [1]), int.Parse (split [2]), int.Parse (split [3])), Quaternion.identity);
				block_array [i - 2].transform.GetChild(0).GetComponent<MeshRenderer> ().material = materialToSpawnArray [int.Parse (split[5])];
				block_array [i - 2].transform.GetChild(0).transform.eulerAngles = new Vector3(270,int.Parse(split[4]),0);
				material_array [i - 2] = int.Parse (split [5]);
				shape_array [i - 2] = int.Parse (split [6]);
			}
			mapChangesSaved = true;
		}

		/// <summary>
		/// Asynchronous: clearMap runs at once, but the blocks are built in the callback when the
		/// data arrives. Lines are split on the letter n ("n"[0]), the separator saveGJMap writes.
		/// </summary>
		public void loadGJMap(string name){
			clearMap ();
			GameJolt.API.DataStore.Get(name,true, result => {
				loadSave = result.Split("n"[0]);

				GetComponent<CreateTerrain>().LoadNewTerrain(int.Parse(loadSave[0]));

				get_count = Mathf.Min (int.Parse (loadSave [1]), maxCounter);
				for (int i = 2; i < get_count + 2; i++) {
					split = loadSave [i].Split (' ');
					block_array [i - 2] = Instantiate (shapesToSpawnHolder[int.Parse(split[6])], new Vector3 (int.Parse (split [1]), int.Parse (split [2]), int.Parse (split [3])), Quaternion.identity);
					block_array [i - 2].transform.GetChild(0).GetComponent<MeshRenderer> ().material = materialToSpawnArray [int.Parse (split[5])];
					block_array [i - 2].transform.GetChild(0).transform.eulerAngles = new Vector3(270,int.Parse(split[4]),0);
					material_array [i - 2] = int.Parse (split [5]);
					shape_array [i - 2] = int.Parse (split [6]);
				}
				mapChangesSaved = true;

				//Find Fractures
				foreach (GameObject ga in GameObject.FindGameObjectsWithTag("fracture"))                  
					Destroy(ga);
			}); 
		}

		/// <summary>
		/// Saves only in edit mode. Occupied slots are packed into consecutive lines numbered from
		/// 0, in an array sized from get_count, so get_count must match the occupied slots. Angles
		/// are rounded, while positions are truncated.
		/// </summary>
		public void saveMap(string name){
			if (isPhysx==false) {
				loadSave = new string[get_count + 2];
				int count = 0;
				for (int i = 0; i < maxCounter; i++) {
					if (block_array [i] != null) {
						loadSave [count + 2] = "" + count + " " + (int)block_array [i].transform.position.x + " " + (int)block_array [i].transform.position.y + " " + (int)block_array [i].transform.position.z + " " + Mathf.RoundToInt (block_array [i].transform.GetChild(0).transform.eulerAngles.y) + " " + material_array [i] + " " + shape_array [i];
						count++;
					}

				}
				loadSave [0] = "" + GetComponent<CreateTerrain> ().localCopy;
				loadSave [1] = "" + count;
				File.WriteAllLines (name, loadSave);
				mapChangesSaved = true;
			}
		}

		/// <summary>
		/// Builds the same lines as saveMap, joins each with a trailing n and stores them through
		/// DataStore.Set, whose success result is ignored. It also shows the marker again.
		/// </summary>
		public void saveGJMap(string name){
			if (isPhysx==false) {
				loadSave = new string[get_count + 2];
				int count = 0;
				for (int i = 0; i < maxCounter; i++) {
					if (block_array [i] != null) {
						loadSave [count + 2] = "" + count + " " + (int)block_array [i].transform.position.x + " " + (int)block_array [i].transform.position.y + " " + (int)block_array [i].transform.position.z + " " + Mathf.RoundToInt (block_array [i].transform.GetChild(0).transform.eulerAngles.y) + " " + material_array [i] + " " + shape_array [i];
						count++;
					}

				}
				loadSave [0] = "" + GetComponent<CreateTerrain> ().localCopy;
				loadSave [1] = "" + count;
				string myString = "";
				for(int i = 0 ; i < loadSave.Length; i++){
					myString += loadSave[i] + "n";
				}
				GameJolt.API.DataStore.Set(name, myString, true, success => {
				});
				Marker.transform.GetChild(0).GetComponent<Renderer>().enabled = true;
				mapChangesSaved = true;
			}
		}

		/// <summary>
		/// Returns to edit mode with normal time, empties the undo ring and every slot, removes
		/// leftover fracture, ball and explosion objects, and sets get_count to 0.
		/// </summary>
		public void clearMap(){
			Marker.transform.GetChild(0).GetComponent<Renderer>().enabled = true;
			for (int i = 0; i < undo_counter.Length; i++) {
				undo_counter [i] = 0;
			}
			slowMotion = false;
			Time.timeScale = 1;
			Time.fixedDeltaTime = 0.03333F * Time.timeScale;
			if(experimentalPhysics==false){
				Physics.defaultSolverIterations = 7;	
			}else{
				Physics.defaultSolverIterations = 2;
			}
			isPhysx = false;
			for (int i = 0; i < maxCounter; i++) {
				if (block_array [i] != null) {
					Destroy (block_array [i]);
					block_array [i] = null;
				}
			}

			foreach (GameObject ga in GameObject.FindGameObjectsWithTag("fracture"))                  
				Destroy(ga);
			foreach (GameObject ga in GameObject.FindGameObjectsWithTag("ball"))                  
				Destroy(ga);
			foreach (GameObject ga in GameObject.FindGameObjectsWithTag("Explosion"))                  
				Destroy(ga);

			Resources.UnloadUnusedAssets ();
			get_count = 0;
		}

		/// <summary>
		/// Picks the mass by the material instance's name, which carries the " (Instance)" suffix
		/// because accessing .material returns a copy. Any other material keeps Unity's default
		/// mass of 1.
		/// </summary>
		void setMass(int i){
			rigBody = block_array [i].transform.GetChild(0).gameObject.GetComponent<Rigidbody> ();
			switch (block_array [i].transform.GetChild(0).GetComponent<MeshRenderer>().material.name) {
			case "brick_material (Instance)":			//brick
				rigBody.mass = 10;
				break;
			case "rock_material (Instance)":		//rock
				rigBody.mass = 10;
				break;
			case "wood_material (Instance)":		//wood
				rigBody.mass = 2;
				break;
			case "metal_material (Instance)":		//metal
				rigBody.mass = 12;
				break;
			case "glass_material (Instance)":		//glass
				rigBody.mass = 3;	
				break;
			case "sand_material (Instance)":		//gravel
				rigBody.mass = 1;
				break;
			case "tree_material (Instance)":		//wood
				rigBody.mass = 2;
				break;
			}
		}

		/// <summary>
		/// Joins the block's child to the neighbour's rigidbody found by the probe ray.
		/// </summary>
		void setJoint(int i, RaycastHit hit){
			FixedJoint joint = block_array [i].transform.GetChild (0).gameObject.AddComponent<FixedJoint> ();
			joint.connectedBody = hit.rigidbody;
			setTorque (i, joint);
		}

		void setJointStatic(int i){
			FixedJoint joint = block_array [i].transform.GetChild (0).gameObject.AddComponent<FixedJoint> ();
			setTorque (i, joint);
		}

		/// <summary>
		/// Break force and torque are set equal per material, from 100 for sand up to 4000 for
		/// metal. Any other material keeps Unity's default unbreakable joint.
		/// </summary>
		void setTorque(int i, FixedJoint joint){
			switch (block_array [i].transform.GetChild(0).GetComponent<MeshRenderer>().material.name) {
			case "brick_material (Instance)":		//brick
				joint.breakForce = 2500f;
				joint.breakTorque = 2500f;
				break;
			case "rock_material (Instance)":		//rock
				joint.breakForce = 1500f;
				joint.breakTorque = 1500f; 
				break;
			case "wood_material (Instance)":		//wood
				joint.breakForce = 500f;
				joint.breakTorque = 500f;
				break;
			case "metal_material (Instance)":		//metal
				joint.breakForce = 4000f;
				joint.breakTorque = 4000f;
				break;
			case "glass_material (Instance)":		//glass
				joint.breakForce = 200f;
				joint.breakTorque = 200f;	
				break;
			case "sand_material (Instance)":		//gravel
				joint.breakForce = 100f;
				joint.breakTorque = 100f;
				break;
			case "tree_material (Instance)":		//wood
				joint.breakForce = 300;
				joint.breakTorque = 300;
				break;
			}
		}
}
