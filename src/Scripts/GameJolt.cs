/*
 * Serializable record holding a type, a key and a value, all stored as strings.
 */
using GameJolt.API;
using GameJolt.API.Core;
using GameJolt.API.Objects;
using GameJolt.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class GameJoltClass
{
    public string type;
    public string key;
    public string value;
}
