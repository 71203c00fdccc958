/*
 * Highlights a mech lab item when the thing it stands for is the one being edited. Each frame a
 * Chassis item compares myRef with the lab's working chassis and a Variant item compares it with
 * the diagram's variant. A match gives the image a half-transparent white tint, and anything else
 * makes it clear. refVariant returns myRef only for Variant items that actually hold a Variant.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MechLabLitItem : MonoBehaviour
{
    /// <summary>
    /// Holds a Mech.Chassis for Chassis items or a Variant for Variant items, depending on
    /// litItemType.
    /// </summary>
    public object myRef;
    public Image myImage;

    public LitItemType litItemType;
    public enum LitItemType{
        Chassis,
        Variant
    }
    public Variant refVariant{
        get{
            switch(litItemType){
                default:
                    return null;
                case LitItemType.Variant:
                    if (myRef != null){
                        if (myRef is Variant){
                            return myRef as Variant;
                        }
                        return null;
                    }
                    return null;
            }
        }
    }

    void Start(){
        myImage = GetComponent<Image>();

    }

    void Update(){
        if (myImage != null){
            bool litUp = false;

            if (mechLab != null){

                switch(litItemType){
                    default:
                        break;
                    case LitItemType.Chassis:
                        if (mechLab == null)
                            break;
                        // The cast requires myRef to hold a Mech.Chassis.
                        litUp = (mechLab.workingChassis == (Mech.Chassis)myRef);
                        break;
                    case LitItemType.Variant:
                        if (mechLab.diagram != null){
                            // Nothing is highlighted while the lab has no diagram.
                            litUp =  (mechLab.diagram.variant == refVariant);
                        }
                        break;
                }
            }
            if (litUp){
                myImage.color = new Color(1, 1, 1, 0.5f);
            }else{
                myImage.color = Color.clear;
            }
        }
    }

    /// <summary>
    /// Returns null when there is no MainUI, and Update then leaves the item unlit.
    /// </summary>
    public MainUI.MechLab mechLab {
        get {
            if (ui != null) {
                return ui.mechLab;
            }
            return null;
        }
    }

    public MainUI ui {
        get {
            return MainUI.mainUI;
        }
    }

    public Main reader {
        get {
            return Main.reader;
        }
    }

}
