/*
 * While the game is unpaused, turns mouse movement into camera yaw and clamped pitch, and locks
 * and hides the cursor. While paused, it frees the cursor. Sensitivity comes from saved settings.
 */
using UnityEngine;

public class MouseLook : MonoBehaviour
{
    public float sensitivity = 1f;

    public float minimumY = -85F;
    public float maximumY = 85F;

    float rotationY;
    float rotationX;

    public GameObject SettingsTransfer;

    public GameMenu gameMenu;

    void Start()
    {
        
        SettingsTransfer = GameObject.FindGameObjectWithTag("SettingsTransfer");

        if (GetComponent<Rigidbody>())
            GetComponent<Rigidbody>().freezeRotation = true;
        sensitivity = SettingsTransfer.GetComponent<SettingsTransfer>().settings.mouse_sensitivity;
    }

    void Update()
    {
        if (gameMenu.GetComponent<GameMenu>().isPaused == 0)
        {
            rotationX += Input.GetAxis("Mouse X") * sensitivity;
            rotationY += Input.GetAxis("Mouse Y") * sensitivity;
            // Pitch is kept within minimumY to maximumY (−85 to 85 by default) so the view cannot
            // flip over. Yaw has no limit.
            rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

            // Pitch is negated so that moving the mouse up tilts the view up.
            transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0);

            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
}
