/*
 * Shows the player mech's jump-jet fuel as a vertical bar on the HUD. CreateNew instantiates the
 * gauge prefab under the HUD, but Start replaces the owner with the player's mech. Update scales
 * the bar to fuel over capacity while the mech has power and moves it aside when it does not. The
 * gauge destroys itself when its owner is gone or the mech has no jump jets.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Events;

public class JJBar : MonoBehaviour
{
    public RectTransform fillBar;

    public static JJBar CreateNew(Mech owner){
        if (owner != null && MainUI.mainUI != null){
            // The gauge prefab is taken from slot 22 of the UI prefab list and placed on the HUD
            // 113 units left of its anchor.
            GameObject g = GameObject.Instantiate(MainUI.mainUI.prefabs[22]);
            g.GetComponent<RectTransform>().SetParent(MainUI.mainUI.HUD.transform, false);
            g.GetComponent<RectTransform>().anchoredPosition = new Vector2(-113, 0);
            g.GetComponent<JJBar>().owner = owner;

            return g.GetComponent<JJBar>();
        }
        return null;
    }

    public Mech owner;
    void Start(){
        // Whatever owner CreateNew set is replaced here by the player's mech, and the gauge
        // removes itself if there is none.
        owner = reader.playerMech;
        if (owner == null)
            Destroy(this.gameObject);
    }

    void Update(){
        if (owner != null){
            if (owner.maxjumpjets > 0)
            {

                if (owner.power)
                {
                    // The bar scales only on y. For example, 30 fuel of 120 gives a scale of 0.25.
                    fillBar.localScale = new Vector3(1, (1f * owner.jumpjetFuel) / owner.maxjumpjets, 1);
                    transform.localPosition = new Vector3((MainUI.uiWidth / 2) - 113, 0, 0);
                }
                else
                {
                    // Without power, the gauge is moved to x equal to the full UI width.
                    transform.localPosition = new Vector3(MainUI.uiWidth, 0, 0);
                }
            }
            else
            {
                Destroy(this.gameObject);
            }
        }
        else
        {
            Destroy(this.gameObject);
            // The HUD's reference is cleared only on this branch, when the owner is gone.
            if (ui.JumpJetUI == this)
                ui.JumpJetUI = null;
        }
    }

    public Main reader {
        get {
            return Main.reader; 
        }
    }

    public MainUI ui {
        get {
            return MainUI.mainUI; 
        }
    }
}
