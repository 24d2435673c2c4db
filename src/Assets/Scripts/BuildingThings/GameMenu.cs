using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using GameJolt.API;
using GameJolt.API.Core;

public class GameMenu : MonoBehaviour
{
	//changing variables
	public GameObject playerObject;

	public GameObject saveMapName;
	public GameObject saveGJMapName;
	public GameObject loadMapName;
	public GameObject loadGJMapName;
	public GameObject DeleteGJMapName;

	public bool loadingGJMap;
	public string currentMap;

	/// <summary>
	/// These are disabled when no user is signed in. oldversionButtons are disabled when this build
	/// is below the remote minimum version.
	/// </summary>
	public Button[] disableButtons;
	public Button[] oldversionButtons;

	public Dropdown savePreview;
	public Dropdown saveGJPreview;

	//non changing variables
	public GameObject FirstTimeGeneralMenu;
	public GameObject NoPhysicsPausedGeneralMenu;
	public GameObject PhysicsPausedGeneralMenu;

	public GameObject NewMapMenu;
	public GameObject LoadMapMenu;
	public GameObject LoadGJMapMenu;
	public GameObject SaveMapMenu;
	public GameObject SaveGJMapMenu;
	public GameObject DeleteGJMapMenu;
	public GameObject shapeMaterialMenu;

	public GameObject LoadMapContentHolder;
	public GameObject LoadGJMapContentHolder;
	public GameObject SaveMapContentHolder;
	public GameObject SaveGJMapContentHolder;
	public GameObject DeleteGJMapContentHolder;

	public GameObject buttonToInstantiate;

	/// <summary>
	/// 0 means playing, 1 means a pause menu is open, and 2 means the shape material menu is open.
	/// Escape is only handled in state 0, and F toggles between 0 and 2.
	/// </summary>
	public int isPaused;
	public Text pauseErrorMessage;

	/// <summary>
	/// These flags make each online list rebuild only once. Saving or deleting online sets all
	/// three back to true so the next opening refetches.
	/// </summary>
	public bool refreshGJLoad = true;
	public bool refreshGJSave = true;
	public bool refreshGJDelete = true;

	public GameJoltClass GJJson;

	public Texture2D currentScreenshot;
	private RenderTexture renderTex;

	private void Start()
	{
		GJJson = new GameJoltClass();
		loadingGJMap = false;
		isPaused = 1;
		// The game starts paused in state 1 with time stopped, until Resume runs.
		Time.timeScale = 0;

		//turns off load online and save online buttons if player is not signed in
		if (GameJolt.API.Manager.Instance.CurrentUser == null)
		{
			for(int i = 0; i < disableButtons.Length; i++)
			{
				disableButtons[i].interactable = false;
			}
		}

		// The remote minimum is compared part by part with 0.7.0, and the first part that differs
		// decides. For example, "0.8.0" ties on the first part, then 7 < 8 disables the old
		// version buttons, while "0.6.9" stops at 7 > 6 and leaves them enabled. An equal version
		// or a null result also leaves them enabled.
		GameJolt.API.DataStore.Get("{\"type\":\"global\",\"key\":\"MinVersionRequired\",\"value\":\"-1\"}", true, delegate(string result)
		{
			if(result != null)
			{
				int[] currentVersion = new int[]{0,7,0};
				string[] minVersion = result.Split('.');

				for (int i = 0; i < 3; i++)
				{
					if (currentVersion[i] > int.Parse(minVersion[i]))
					{
						break;
					}
					else if (currentVersion[i] < int.Parse(minVersion[i]))
					{
						for(int j = 0; j < oldversionButtons.Length; j++)
						{
							oldversionButtons[j].interactable = false;
						}
						break;
					}
				}
			}
		});

		//set up texture and render texture for preview screenshots
		currentScreenshot = new Texture2D(240, 135, TextureFormat.RGB24, false);
		renderTex = new RenderTexture(240, 135, 24);
	}

	private void Update()
	{
		if(isPaused == 0)
		{
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				if (playerObject.GetComponent<Instantiation>().isPhysx)
				{
					PhysicsPausedGeneralMenu.SetActive(true);
					NewMapMenu.SetActive(true);
				}
				else
				{
					NoPhysicsPausedGeneralMenu.SetActive(true);
					NewMapMenu.SetActive(true);
				}

				isPaused = 1;
				Time.timeScale = 0;
			}

			//turn on the shape material menu
			if(Input.GetKeyDown(KeyCode.F) && playerObject.GetComponent<Instantiation>().isPhysx == false)
			{
				shapeMaterialMenu.SetActive(true);
				isPaused = 2;
				Time.timeScale = 0;
			}
			// While playing, the error text is hidden every frame, so an old message is gone when
			// a menu opens again.
			pauseErrorMessage.enabled = false;
		}
		else if(isPaused == 2)
		{
			//turn off the shape material menu
			if(Input.GetKeyDown(KeyCode.F) && playerObject.GetComponent<Instantiation>().isPhysx == false)
			{
				shapeMaterialMenu.SetActive(false);
				isPaused = 0;
				Time.timeScale = 1;
			}
		}
	}

	public void MapMenu()
	{
		hideRightMenus();
		NewMapMenu.SetActive(true);
	}

	public void NewMap(int n)
	{
		playerObject.GetComponent<Instantiation>().clearMap();
		playerObject.GetComponent<CreateTerrain>().LoadNewTerrain(n);
		Resume();
	}

	public void LoadMenu()
	{
		hideRightMenus();
		LoadMapMenu.SetActive(true);

		//function to destroy any buttons that are in the content window
		foreach(Transform child in LoadMapContentHolder.transform)
		{
			GameObject.Destroy(child.gameObject);
		}
		Resources.UnloadUnusedAssets();

		// The Maps folder path is built the same way in every method here. Keep these expressions
		// identical or maps and previews will be read and written in different places.
		DirectoryInfo dirInfo = new DirectoryInfo(Application.dataPath.Substring(0, Application.dataPath.Length - 17) + "Maps");
		FileInfo[] info = dirInfo.GetFiles("*.map");
		FileInfo[] pictures = dirInfo.GetFiles("*.jpg");
		foreach (FileInfo f in info)
		{
			//instantiate a new button for every map
			GameObject button = Instantiate(buttonToInstantiate, LoadMapContentHolder.transform);
			button.transform.GetChild(0).GetComponent<Text>().text = Path.GetFileNameWithoutExtension(f.ToString());

			//add a onclick event to the new button to change the name of the map to load
			button.GetComponent<Button>().onClick.AddListener(() => loadMapName.GetComponent<InputField>().text = button.transform.GetChild(0).GetComponent<Text>().text);

			//load the previews into the buttons if they are there
			for (int j = 0; j < pictures.Length; j++)
			{
				if (Path.GetFileNameWithoutExtension(pictures[j].ToString()).Equals(Path.GetFileNameWithoutExtension(f.ToString())))
				{
					// The 0 by 0 size is a placeholder, and LoadImage resizes the texture to the
					// image.
					Texture2D tempPreview = new Texture2D(0, 0);
					tempPreview.LoadImage(File.ReadAllBytes(Application.dataPath.Substring(0, Application.dataPath.Length - 17) + "Maps/" + Path.GetFileName(pictures[j].ToString())));
					// The pivot is at (0,0), the bottom-left corner of the sprite.
					button.GetComponent<Image>().sprite = Sprite.Create(tempPreview, new Rect(0, 0, tempPreview.width, tempPreview.height), new Vector2(0, 0));
					break;
				}
			}
		}
	}

	public void LoadMap()
	{
		// The typed name is used without its extension, so "castle" reads Maps/castle.map. A
		// missing file shows an error and the game stays paused.
		if (File.Exists(Application.dataPath.Substring(0, Application.dataPath.Length - 17) + "Maps/" + loadMapName.GetComponent<InputField>().text + ".map"))
		{
			currentMap = loadMapName.GetComponent<InputField>().text;
			playerObject.GetComponent<Instantiation>().loadMap(Application.dataPath.Substring(0, Application.dataPath.Length - 17) + "Maps/" + currentMap + ".map");
			loadingGJMap = false;
			Resume();
		}
		else
		{
			pauseErrorMessage.text = "Select a map to load";
			pauseErrorMessage.enabled = true;
		}
	}

	public void LoadGJMenu()
	{
		hideRightMenus();
		LoadGJMapMenu.SetActive(true);

		// Returning here keeps the buttons built last time and avoids refetching every key.
		if (!refreshGJLoad)
		{
			return;
		}
		else
		{
			// The flag is cleared before the request, so if nothing comes back the list stays as
			// it was until SaveGJMap or DeleteGJMap sets the flag again.
			refreshGJLoad = false;
		}

		// The list is only rebuilt when the global AllowMapReading value is exactly "true". Any
		// other value, including null, leaves the old buttons in place.
		GameJolt.API.DataStore.Get("{\"type\":\"global\",\"key\":\"AllowMapReading\",\"value\":\"-1\"}", true, delegate(string result)
		{
			if (result != null && result.Equals("true"))
			{
				GameJolt.API.DataStore.GetKeys(true, delegate(string[] GJKeys)
				{
					//function to destroy any buttons that are in the content window
					foreach (Transform child in LoadGJMapContentHolder.transform)
					{
						Destroy(child.gameObject);
					}
					Resources.UnloadUnusedAssets();

					if (GJKeys != null) 
					{
						Debug.Log("Online maps found");
						for (int i = 0; i < GJKeys.Length; i++) 
						{
							// Only keys stored as JSON objects can be map entries, so all other
							// keys are skipped.
							if (!GJKeys[i].StartsWith("{"))
							{
								continue;
							}

							// Map keys use the layout from dataStoreKey: type "map", key is the
							// author's name, value is the map name. GJJson is overwritten by every
							// key parsed.
							GJJson = JsonUtility.FromJson<GameJoltClass>(GJKeys[i]);
							if (GJJson.type.Equals("map")) 
							{
								//instantiate a new button for every valid map
								GameObject button = Instantiate(buttonToInstantiate, LoadGJMapContentHolder.transform);
								button.transform.GetChild(0).GetComponent<Text>().text = GJJson.value + " By: " + GJJson.key;

								//store full key as a child text component so we can get it later
								button.transform.GetChild(1).GetComponent<Text>().text = GJKeys[i];

								//add a onclick event to the new button to change the name of the map to load
								button.GetComponent<Button>().onClick.AddListener(() => loadGJMapName.GetComponent<InputField>().text = button.transform.GetChild(1).GetComponent<Text>().text);

								//load the preview picture into the button if there is one
								GJJson.type = "picture";
								// This callback runs after the loop has moved on. The key is built
								// now, and the captured button is this iteration's own local, so
								// the image lands on the right button.
								GameJolt.API.DataStore.Get(JsonUtility.ToJson(GJJson), true, delegate(string result2)
								{
									if (result2 != null)
									{
										Debug.Log("Picture found");
										Texture2D tempPreview = new Texture2D(0, 0);
										// Online previews are stored as base64 text of JPG bytes.
										tempPreview.LoadImage(Convert.FromBase64String(result2));
										button.GetComponent<Image>().sprite = Sprite.Create(tempPreview, new Rect(0, 0, tempPreview.width, tempPreview.height), new Vector2(0, 0));
									}
								});
							}
						}
					}
				});
			}
		});
	}

	public void LoadGJMap()
	{
		if (loadGJMapName.GetComponent<InputField>().text.Equals(String.Empty))
		{
			pauseErrorMessage.text = "Select a map to load";
			pauseErrorMessage.enabled = true;
		}
		else 
		{
			currentMap = loadGJMapName.GetComponent<InputField>().text;
			// When loadingGJMap is true, currentMap holds the full data store key. Otherwise it
			// holds a bare file name without ".map". ReplayMap and EditMap branch on this.
			playerObject.GetComponent<Instantiation>().loadGJMap(currentMap);
			loadingGJMap = true;
			Resume();
		}
	}

	public void SaveMenu()
	{
		hideRightMenus();
		SaveMapMenu.SetActive(true);

		//function to destroy any buttons that are in the content window
		foreach (Transform child in SaveMapContentHolder.transform)
		{
			Destroy(child.gameObject);
		}
		Resources.UnloadUnusedAssets();

		DirectoryInfo dirInfo = new DirectoryInfo(Application.dataPath.Substring(0, Application.dataPath.Length - 17) + "Maps");
		FileInfo[] info = dirInfo.GetFiles("*.map");
		FileInfo[] pictures = dirInfo.GetFiles("*.jpg");
		foreach (FileInfo f in info)
		{
			//instantiate a new button for every map
			GameObject button = Instantiate(buttonToInstantiate, SaveMapContentHolder.transform);
			button.transform.GetChild(0).GetComponent<Text>().text = Path.GetFileNameWithoutExtension(f.ToString());

			//add a onclick event to the new button to change the name of the map to save
			button.GetComponent<Button>().onClick.AddListener(() => saveMapName.GetComponent<InputField>().text = button.transform.GetChild(0).GetComponent<Text>().text);

			//load the previews into the buttons if they are there
			for (int j = 0; j < pictures.Length; j++)
			{
				if (Path.GetFileNameWithoutExtension(pictures[j].ToString()).Equals(Path.GetFileNameWithoutExtension(f.ToString())))
				{
					Texture2D tempPreview = new Texture2D(0, 0);
					tempPreview.LoadImage(File.ReadAllBytes(Application.dataPath.Substring(0, Application.dataPath.Length - 17) + "Maps/" + Path.GetFileName(pictures[j].ToString())));
					button.GetComponent<Image>().sprite = Sprite.Create(tempPreview, new Rect(0, 0, tempPreview.width, tempPreview.height), new Vector2(0, 0));
					break;
				}
			}
		}
	}

	public void SaveMap()
	{
		if (saveMapName.GetComponent<InputField>().text.Equals(String.Empty))
		{
			pauseErrorMessage.text = "Save name required";
			pauseErrorMessage.enabled = true;
		}
		else 
		{
			currentMap = saveMapName.GetComponent<InputField>().text;
			playerObject.GetComponent<Instantiation>().saveMap(Application.dataPath.Substring(0, Application.dataPath.Length - 17) + "Maps/" + saveMapName.GetComponent<InputField>().text + ".map");
			loadingGJMap = false;

			hideAllMenus();

			// Preview options: 0 keeps the existing picture, 1 takes a new one, 2 removes it.
			switch (savePreview.value)
			{
				//leave any existing preview as it is
				case 0:
					break;
				//take a preview picture
				case 1:
					takePicture();
					// The JPG takes the map's name so LoadMenu and SaveMenu can pair it with the
					// map.
					File.WriteAllBytes(Application.dataPath.Substring(0, Application.dataPath.Length - 17) + "Maps/" + saveMapName.GetComponent<InputField>().text + ".jpg", currentScreenshot.EncodeToJPG(100));
					break;
				//no preview was selected so delete any preview image that may be there
				case 2:
					if (File.Exists(Application.dataPath.Substring(0, Application.dataPath.Length - 17) + "Maps/" + saveMapName.GetComponent<InputField>().text + ".jpg"))
					{
						File.Delete(Application.dataPath.Substring(0, Application.dataPath.Length - 17) + "Maps/" + saveMapName.GetComponent<InputField>().text + ".jpg");
					}
					break;
			}

			Resume();
		}
	}
	
	public void SaveGJMenu()
	{
		hideRightMenus();
		SaveGJMapMenu.SetActive(true);

		if (!refreshGJSave)
		{
			return;
		}
		else
		{
			refreshGJSave = false;
		}

		GameJolt.API.DataStore.Get("{\"type\":\"global\",\"key\":\"AllowMapWritting\",\"value\":\"-1\"}", true, delegate(string result)
		{
			if (result != null && result.Equals("true"))
			{
				GameJolt.API.DataStore.GetKeys(true, delegate(string[] GJKeys)
				{
					//function to destroy any buttons that are in the content window
					foreach (Transform child in SaveGJMapContentHolder.transform)
					{
						Destroy(child.gameObject);
					}
					Resources.UnloadUnusedAssets();

					if (GJKeys != null) 
					{
						Debug.Log("Online maps found");
						for (int i = 0; i < GJKeys.Length; i++) 
						{
							if (!GJKeys[i].StartsWith("{"))
							{
								continue;
							}

							GJJson = JsonUtility.FromJson<GameJoltClass>(GJKeys[i]);
							if (GJJson.type.Equals("map")) 
							{
								// The save and delete lists only show maps whose key field matches
								// the signed-in user's name.
								if(GJJson.key != GameJolt.API.Manager.Instance.CurrentUser.Name)
								{
									continue;
								}

								//instantiate a new button for every map
								GameObject button = Instantiate(buttonToInstantiate, SaveGJMapContentHolder.transform);
								button.transform.GetChild(0).GetComponent<Text>().text = GJJson.value;

								//add a onclick event to the new button to change the name of the map to save
								button.GetComponent<Button>().onClick.AddListener(() => saveGJMapName.GetComponent<InputField>().text = button.transform.GetChild(0).GetComponent<Text>().text);

								//load the preview picture into the button if there is one
								GJJson.type = "picture";
								GameJolt.API.DataStore.Get(JsonUtility.ToJson(GJJson), true, delegate(string result2)
								{
									if (result2 != null)
									{
										Texture2D tempPreview = new Texture2D(0, 0);
										tempPreview.LoadImage(Convert.FromBase64String(result2));
										button.GetComponent<Image>().sprite = Sprite.Create(tempPreview, new Rect(0, 0, tempPreview.width, tempPreview.height), new Vector2(0, 0));
									}
								});
							}
						}
					}
				});
			}
		});
	}

	public void SaveGJMap()
	{
		if (saveGJMapName.GetComponent<InputField>().text.Equals(String.Empty))
		{
			pauseErrorMessage.text = "Save name required";
			pauseErrorMessage.enabled = true;
		}
		else 
		{
			// The flags are set before any request, so every online list refetches on its next
			// opening whatever the save does.
			refreshGJSave = true;
			refreshGJLoad = true;
			refreshGJDelete = true;

			//get the max limit for a player
			GameJolt.API.DataStore.Get("{\"type\":\"global\",\"key\":\"MaxMapWritting\",\"value\":\"-1\"}", true, delegate(string limit)
			{
				//get the number of maps a player has already saved
				GameJolt.API.DataStore.Get(dataStoreKey("local", GameJolt.API.Manager.Instance.CurrentUser.Name, "-1"), true, delegate(string user)
				{
					// If either the limit or the user's counter comes back null, nothing is saved
					// and no message is shown. The menu stays open.
					if(user != null && limit != null)
					{
						int WriteUser = int.Parse(user);
						int WriteLimit = int.Parse(limit);
					
						//check to see if the map already exists
					    GameJolt.API.DataStore.Get(dataStoreKey("map", GameJolt.API.Manager.Instance.CurrentUser.Name, saveGJMapName.GetComponent<InputField>().text), true, delegate(string map)
					    {
							// Overwriting an existing map never uses up quota, and only a new map
							// raises the counter. With a limit of 5 and a count of 5, re-saving
							// "castle" still works, but a new name shows "Online map limit
							// reached".
							if(map != null)
							{
								playerObject.GetComponent<Instantiation>().saveGJMap(dataStoreKey("map", GameJolt.API.Manager.Instance.CurrentUser.Name, saveGJMapName.GetComponent<InputField>().text));

								//save a screenshot to the data store
								switch (saveGJPreview.value)
								{
									//leave any existing preview as it is
									case 0:
										break;
									//take a preview picture
									case 1:
										takePicture();
										GameJolt.API.DataStore.Set(dataStoreKey("picture", GameJolt.API.Manager.Instance.CurrentUser.Name, saveGJMapName.GetComponent<InputField>().text), System.Convert.ToBase64String(currentScreenshot.EncodeToJPG(100)), true, delegate (bool success_2)
										{
										});
										break;
									//no preview was selected so delete any preview image that may be there
									case 2:
										GameJolt.API.DataStore.Delete(dataStoreKey("picture", GameJolt.API.Manager.Instance.CurrentUser.Name, saveGJMapName.GetComponent<InputField>().text), true, delegate (bool success_2)
										{
										});
										break;
								}

								// The full key is stored so ReplayMap and EditMap fetch this map
								// from the data store.
								currentMap = dataStoreKey("map", GameJolt.API.Manager.Instance.CurrentUser.Name, saveGJMapName.GetComponent<InputField>().text);
								loadingGJMap = true;
								Resume();
							}
							else if (WriteUser < WriteLimit)
							{
								playerObject.GetComponent<Instantiation>().saveGJMap(dataStoreKey("map", GameJolt.API.Manager.Instance.CurrentUser.Name, saveGJMapName.GetComponent<InputField>().text));

								WriteUser++;
								GameJolt.API.DataStore.Set(dataStoreKey("local", GameJolt.API.Manager.Instance.CurrentUser.Name, "-1"), WriteUser.ToString(), true, delegate (bool success_2)
								{
								});

								//save a screenshot to the data store
								switch (saveGJPreview.value)
								{
									//leave any existing preview as it is
									case 0:
										break;
									//take a preview picture
									case 1:
										takePicture();
										GameJolt.API.DataStore.Set(dataStoreKey("picture", GameJolt.API.Manager.Instance.CurrentUser.Name, saveGJMapName.GetComponent<InputField>().text), System.Convert.ToBase64String(currentScreenshot.EncodeToJPG(100)), true, delegate (bool success_2)
										{
										});
										break;
									//no preview was selected so delete any preview image that may be there
									case 2:
										GameJolt.API.DataStore.Delete(dataStoreKey("picture", GameJolt.API.Manager.Instance.CurrentUser.Name, saveGJMapName.GetComponent<InputField>().text), true, delegate (bool success_2)
										{
										});
										break;
								}

								currentMap = dataStoreKey("map", GameJolt.API.Manager.Instance.CurrentUser.Name, saveGJMapName.GetComponent<InputField>().text);
								loadingGJMap = true;
								Resume();
							}
							else
							{
								pauseErrorMessage.text = "Online map limit reached";
								pauseErrorMessage.enabled = true;
							}
					    });
					}
				});
			});
		}
	}

	public void DeleteGJMenu()
	{
		hideRightMenus();
		DeleteGJMapMenu.SetActive(true);

		if (!refreshGJDelete)
		{
			return;
		}
		else
		{
			refreshGJDelete = false;
		}

		GameJolt.API.DataStore.Get("{\"type\":\"global\",\"key\":\"AllowMapWritting\",\"value\":\"-1\"}", true, delegate(string result)
		{
			if (result != null && result.Equals("true"))
			{
				GameJolt.API.DataStore.GetKeys(true, delegate(string[] GJKeys)
				{
					//function to destroy any buttons that are in the content window
					foreach (Transform child in DeleteGJMapContentHolder.transform)
					{
						Destroy(child.gameObject);
					}
					Resources.UnloadUnusedAssets();

					if (GJKeys != null) 
					{
						Debug.Log("Online maps found");
						for (int i = 0; i < GJKeys.Length; i++) 
						{
							if (!GJKeys[i].StartsWith("{"))
							{
								continue;
							}

							GJJson = JsonUtility.FromJson<GameJoltClass>(GJKeys[i]);
							if (GJJson.type.Equals("map")) 
							{
								if(GJJson.key != GameJolt.API.Manager.Instance.CurrentUser.Name)
								{
									continue;
								}

								//instantiate a new button for every map
								GameObject button = Instantiate(buttonToInstantiate, DeleteGJMapContentHolder.transform);
								button.transform.GetChild(0).GetComponent<Text>().text = GJJson.value;

								//add a onclick event to the new button to change the name of the map to delete
								button.GetComponent<Button>().onClick.AddListener(() => DeleteGJMapName.GetComponent<InputField>().text = button.transform.GetChild(0).GetComponent<Text>().text);

								//load the preview picture into the button if there is one
								GJJson.type = "picture";
								GameJolt.API.DataStore.Get(JsonUtility.ToJson(GJJson), true, delegate(string result2)
								{
									if (result2 != null)
									{
										Texture2D tempPreview = new Texture2D(0, 0);
										tempPreview.LoadImage(Convert.FromBase64String(result2));
										button.GetComponent<Image>().sprite = Sprite.Create(tempPreview, new Rect(0, 0, tempPreview.width, tempPreview.height), new Vector2(0, 0));
									}
								});
							}
						}
					}
				});
			}
		});
	}

	public void DeleteGJMap()
	{
		if (DeleteGJMapName.GetComponent<InputField>().text.Equals(String.Empty))
		{
			pauseErrorMessage.text = "No map selected";
			pauseErrorMessage.enabled = true;
		}
		else
		{
			refreshGJDelete = true;
			refreshGJSave = true;
			refreshGJLoad = true;

			// The load selection is cleared so a key that is being deleted can't still be loaded
			// from the old selection.
			loadGJMapName.GetComponent<InputField>().text = String.Empty;

			GameJolt.API.DataStore.Delete(dataStoreKey("map", GameJolt.API.Manager.Instance.CurrentUser.Name, DeleteGJMapName.GetComponent<InputField>().text), true, delegate(bool success)
			{
				if (success)
				{
					// The preview is only removed after the map delete succeeds. The counter is
					// lowered whatever the preview delete returns.
					GameJolt.API.DataStore.Delete(dataStoreKey("picture", GameJolt.API.Manager.Instance.CurrentUser.Name, DeleteGJMapName.GetComponent<InputField>().text), true, delegate(bool success_2)
					{
						Debug.Log("Map and picture deleted");
						GameJolt.API.DataStore.Get(dataStoreKey("local", GameJolt.API.Manager.Instance.CurrentUser.Name, "-1"), true, delegate(string user)
						{
							int WriteUser = int.Parse(user);
							WriteUser = WriteUser - 1;
							// The counter never goes below zero. A stored 0 becomes -1 and is set
							// back to 0.
							if(WriteUser < 0)
							{
								WriteUser = 0;
							}
							GameJolt.API.DataStore.Set(dataStoreKey("local", GameJolt.API.Manager.Instance.CurrentUser.Name, "-1"), WriteUser.ToString(), true, delegate(bool success_4)
							{
							});
							Debug.Log("Reduced map counter");
						});
						// refreshGJDelete was set to true above, so this rebuilds the list without
						// the deleted map.
						DeleteGJMenu();
					});
				}
			});
		}
	}

	public void SimulateMap()
	{
		// Simulation can only start from edit mode, and only after the changes are saved, so a
		// replay can reload the same state.
		if (playerObject.GetComponent<Instantiation>().isPhysx == false)
		{
			if (playerObject.GetComponent<Instantiation>().mapChangesSaved == true)
			{
				Debug.Log("Simulation starting");
				Resume();
				StartCoroutine(playerObject.GetComponent<Instantiation>().enablePhysics());
			}
			else
			{
				pauseErrorMessage.text = "Map changes need to be saved first";
				pauseErrorMessage.enabled = true;
			}
		}
	}

	public void ReplayMap()
	{
		if(loadingGJMap)
		{
			// Checks that the key still exists before reloading. Only a null result counts as
			// removed.
			GameJolt.API.DataStore.Get(currentMap, true, delegate(string map)
			{
				if (map != null) 
				{
					playerObject.GetComponent<Instantiation>().loadGJMap(currentMap);
					Resume();
				}
				else
				{
					pauseErrorMessage.text = "This map has been removed from GameJolt";
					pauseErrorMessage.enabled = true;
				}
			});
		}
		else
		{
			playerObject.GetComponent<Instantiation>().loadMap(Application.dataPath.Substring(0, Application.dataPath.Length - 17) + "Maps/" + currentMap + ".map");
			Resume();
			SimulateMap();
		}
	}

	public void EditMap()
	{
		if(loadingGJMap && currentMap != null)
		{
			GameJolt.API.DataStore.Get(currentMap, true, delegate(string map)
			{
				if (map != null)
				{
					playerObject.GetComponent<Instantiation>().loadGJMap(currentMap);
					Resume();
				}
				else
				{
					pauseErrorMessage.text = "This map has been removed from GameJolt";
					pauseErrorMessage.enabled = true;
				}
			});
		}
		else
		{
			playerObject.GetComponent<Instantiation>().loadMap(Application.dataPath.Substring(0, Application.dataPath.Length - 17) + "Maps/" + currentMap + ".map");
			Resume();
		}
	}

	// SIMPLE FUNCTIONS TO RESUME/MAINMENU THE GAME
	public void Resume()
	{
		Time.timeScale = 1;
		// With timeScale just set to 1, this gives 0.03333 s per physics step, about 30 steps per
		// second.
		Time.fixedDeltaTime = 0.03333f * Time.timeScale;
		isPaused = 0;
		hideAllMenus();
	}

	public void MainMenu()
	{
		Time.timeScale = 1;
		Time.fixedDeltaTime = 0.03333f * Time.timeScale;
		// This name must match a scene in the build.
		SceneManager.LoadScene("menu_scene");
	}

	//preview render function adapted from https://forum.unity.com/threads/simple-way-to-cache-reuse-the-picture-of-a-camera.258257/
	public void takePicture()
	{
		//get main camera
		Camera renderCamera = Camera.main;

		//set the camera to send a picture to a texture
		renderCamera.targetTexture = renderTex;

		//simulate a render
		renderCamera.Render();

		//set the texture as the active one
		RenderTexture.active = renderTex;

		//save to the texture
		currentScreenshot.ReadPixels(new Rect(0, 0, 240, 135), 0, 0);

		//clear the texture
		RenderTexture.active = null;
		// ReadPixels reads from RenderTexture.active, so the target is only reset after the read.
		// Resetting both the camera target and the active texture sends later frames back to the
		// screen.
		renderCamera.targetTexture = null;
		renderTex.DiscardContents();
	}

	//FUNCTION INDICATORS
	private void hideAllMenus()
	{
		FirstTimeGeneralMenu.SetActive(false);
		NoPhysicsPausedGeneralMenu.SetActive(false);
		PhysicsPausedGeneralMenu.SetActive(false);
		NewMapMenu.SetActive(false);
		LoadMapMenu.SetActive(false);
		LoadGJMapMenu.SetActive(false);
		SaveMapMenu.SetActive(false);
		SaveGJMapMenu.SetActive(false);
		DeleteGJMapMenu.SetActive(false);
	}

	//builds a data store key in the same json layout the map list reads back
	private string dataStoreKey(string type, string key, string value)
	{
		// The type values used are "map", "picture" and "local". The list menus parse keys back in
		// this same layout.
		GameJoltClass entry = new GameJoltClass();
		entry.type = type;
		entry.key = key;
		entry.value = value;
		return JsonUtility.ToJson(entry);
	}

	//hides all the right menus so we can turn them back on when needed
	private void hideRightMenus()
	{
        // Unlike hideAllMenus, this leaves the general pause menus visible.
        NewMapMenu.SetActive(false);
        LoadMapMenu.SetActive(false);
        LoadGJMapMenu.SetActive(false);
        SaveMapMenu.SetActive(false);
        SaveGJMapMenu.SetActive(false);
		DeleteGJMapMenu.SetActive(false);
	}

    //shape selection toggle
    public void shapeSelect(int shape)
    {
        // Shape buttons pass 1-based numbers, stored 0-based. Button 3 becomes index 2. The same
        // slot is written in Instantiation and GuiDraw so the preview matches the spawned shape.
        shape = shape - 1;
        playerObject.GetComponent<Instantiation>().shapesToSpawnArray[playerObject.GetComponent<Instantiation>().shapeToSpawnSelected] = (shape);
        playerObject.GetComponent<GuiDraw>().previewArray[playerObject.GetComponent<Instantiation>().shapeToSpawnSelected] = (shape);
    }
}
