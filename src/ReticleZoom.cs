using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The reticle's zoom window: a second camera with a narrow view along the main camera's line
/// through the reticle, drawn into a texture that the lens (a square on the HUD, centred on the
/// reticle) shows while the mode is Open. lockedMode keeps it open after the Zoom key is released.
/// </summary>
public class ReticleZoom : MonoBehaviour
{
    public enum Mode
    {
        Closed,
        Open
    }

    const int lensSize = 256;
    const float magnification = 4f;

    public Mode mode = Mode.Closed;
    public bool lockedMode;
    public Camera zoomCamera;
    public RawImage lens;

    void Awake()
    {
        zoomCamera = gameObject.AddComponent<Camera>();
        zoomCamera.targetTexture = new RenderTexture(lensSize, lensSize, 16);
        // It stays disabled: it only feeds the lens texture and must never be taken for the
        // main camera.
        zoomCamera.enabled = false;
        lens = MainUI.CreateRawImageRect(MainUI.mainUI.HUD.transform);
        lens.gameObject.name = "Zoom lens";
        lens.texture = zoomCamera.targetTexture;
        lens.raycastTarget = false;
        MainUI.SetRectSize(lens.rectTransform, lensSize, lensSize);
        lens.gameObject.SetActive(false);
    }

    void LateUpdate()
    {
        Camera main = Camera.main;
        bool open = mode == Mode.Open && main != null;
        if (lens.gameObject.activeSelf != open)
            lens.gameObject.SetActive(open);
        if (!open)
            return;
        Vector2 aim = MainUI.mainUI.reticle != null ? MainUI.mainUI.reticle.savedMousePosition : new Vector2(Screen.width / 2, Screen.height / 2);
        Ray ray = main.ScreenPointToRay(aim);
        zoomCamera.transform.position = main.transform.position;
        zoomCamera.transform.rotation = Quaternion.LookRotation(ray.direction, main.transform.up);
        zoomCamera.fieldOfView = main.fieldOfView / magnification;
        zoomCamera.nearClipPlane = main.nearClipPlane;
        zoomCamera.farClipPlane = main.farClipPlane;
        if (MainUI.mainUI.reticle != null && MainUI.mainUI.reticle.main != null)
            lens.rectTransform.position = MainUI.mainUI.reticle.main.rectTransform.position;
    }

    void OnDestroy()
    {
        if (lens != null)
            Destroy(lens.gameObject);
    }
}
