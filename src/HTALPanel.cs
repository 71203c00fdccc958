/*
 * Shows a HUD panel with the damage state of one mech variant, either as per-section bars drawn
 * through cloned shader materials or as a live camera image. Start clones each section's material,
 * works out an on-screen and an off-screen position, and forces the display mode once so the bars
 * and the image start in a known state. Update follows the player's variant when no subject is
 * set, handles the toggle keys, labels the mech that most threatens the subject, and writes armor
 * and damage ratios into every section material. It also slides the panel toward one of its two
 * positions depending on whether the player's mech has power. The subject setter keeps the on-HTAL
 * and camera-selection flags on the mechs in step with what the panel shows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class HTALPanel : MonoBehaviour
{
    public static HTALPanel Create(){

        // Loads the prefab from Resources, instantiates it and returns its HTALPanel component, or
        // null if the prefab has none.
        GameObject g = GameObject.Instantiate(Resources.Load("UIPrefabs/HTALPanelPrefab") as GameObject);
        return g.GetComponent<HTALPanel>();
    }

    public enum DisplayMode{
        Animated,
        HTAL,
        Doll,
    }

    /// <summary>
    /// Shared by every panel, so a new panel starts in the last mode any panel was set to; the
    /// initial value is the enum's default, Animated.
    /// </summary>
    public static DisplayMode globalDisplayMode = new DisplayMode();
    private DisplayMode _displayMode = new DisplayMode();
    public DisplayMode displayMode {
        get {
            return _displayMode;
        }
        set {
            // Objects are switched only when the mode changes: Animated shows the camera image and
            // hides the bars, while HTAL and Doll both show the bars. The value is stored,
            // including in globalDisplayMode, even when it is unchanged.
            if (value != _displayMode)
            {
                if (value == DisplayMode.Animated)
                {

                    animated.gameObject.SetActive(true);
                    bars.SetActive(false);
                }
                else
                {

                    animated.gameObject.SetActive(false);
                    bars.SetActive(true);
                }
            }
            _displayMode = value;

            globalDisplayMode = value;
        }
    }

    public RectTransform rectTransform{
        get{
            return (this.transform as RectTransform);
        }
    }
    private Variant _subject;
    /// <summary>
    /// Setting a subject moves the camera selection and the on-HTAL flag from the previous mech to
    /// the new one and relabels the extras text. The labels are written only when the subject
    /// changes, but the new subject's camera is marked selected on every assignment.
    /// </summary>
    public Variant subject{
        get{
            return _subject;
        }
        set{
            if (value!= _subject){
                // The previous subject loses its camera selection and its on-HTAL flag before
                // the new one, if any, is labelled.
                if (_subject!= null){
                    if (_subject.mechUser != null){
                        _subject.mechUser.unit.selfCam.selected = false;
                        _subject.mechUser.onHTAL = false;
                    } 
                }
                if (value != null){
                    
                    if (value.mechUser != null){
                        // AI and networked mechs get a demonym plus a designation worked out
                        // relative to the player's IFF when a player mech exists, and the pilot's
                        // client name in networked sessions; every other control mode shows only
                        // the variant's chassis.
                        switch(value.mechUser.controlMode){
                            default:
                                extras2.text = value.chassis.ToString();
                                break;
                            case UnitEntity.ControlMode.AI:
                            case UnitEntity.ControlMode.Networked:
                                if (extras2 != null){
                                    string desig = value.mechUser.chassis.ToString();
                                    if (Main.reader.playerMech != null)
                                    {
                                        desig = Mech.ChassisDesignation(value.mechUser.chassis, Main.reader.playerMech.iff);
                                    }
                                    extras2.text = value.mechUser.iff.demonym + " " + desig;
                                }
                                if (extras1 != null){
                                    if (reader.networked){
                                        extras1.text = value.mechUser.myNetworkController.myClientData.clientName;
                                    }
                                }
                                break;
                        }
                        value.mechUser.onHTAL = true;
                    }
                }
                else{
                    // A null subject leaves both extras lines empty.
                    ExtrasClear();
                }
            }
            _subject = value;
            if (_subject != null){
                if (_subject.mechUser != null){
                    _subject.mechUser.unit.selfCam.selected = true;
                }
            }
        }
    }

    void ExtrasClear(){
        if (extras1 != null){
            extras1.text = "";
        }
        if (extras2 != null){
            extras2.text = "";
        }
    }


    public Image main;
    public RawImage animated;
    public GameObject bars;

    /// <summary>
    /// The panel's position as it slides between powerUpPosition, where the prefab placed it, and
    /// shutDownPosition, where it is pushed out to the side.
    /// </summary>
    Vector3 curPosition;

    Vector3 powerUpPosition;
    Vector3 shutDownPosition;
    public Image head;
    public Image torsoL;
    public Image torsoC;

    public Image torsoR;
    public Image torsoL_R;
    public Image torsoC_R;
    public Image torsoR_R;

    public Image armL;
    public Image armR;
    public Image legL;
    public Image legR;

    Material headM;
    Material torsoLM;
    Material torsoCM;
    Material torsoRM;
    Material torsoL_RM;
    Material torsoC_RM;
    Material torsoR_RM;
    Material armLM;
    Material armRM;
    Material legLM;
    Material legRM;

    /// <summary>
    /// Each shader property ID is looked up on first use and cached, with -1 marking a value that
    /// has not been looked up yet.
    /// </summary>
    static int _shaderParam_float_damage = -1;
    public static int shaderParam_float_damage {
        get {
            if (_shaderParam_float_damage == -1) {
                _shaderParam_float_damage = Shader.PropertyToID("_Damage");
            }
            return _shaderParam_float_damage;
        }
    }
    static int _shaderParam_float_armor = -1;
    public static int shaderParam_float_armor {
        get {
            if (_shaderParam_float_armor == -1) {
                _shaderParam_float_armor = Shader.PropertyToID("_Armor");
            }
            return _shaderParam_float_armor;
        }
    }

    
    static int _shaderParam_float_damageR = -1;
    public static int shaderParam_float_damageR {
        get {
            if (_shaderParam_float_damageR == -1) {
                _shaderParam_float_damageR = Shader.PropertyToID("_DamageRear");
            }
            return _shaderParam_float_damageR;
        }
    }
    static int _shaderParam_float_armorR = -1;
    public static int shaderParam_float_armorR {
        get {
            if (_shaderParam_float_armorR == -1) {
                _shaderParam_float_armorR = Shader.PropertyToID("_ArmorRear");
            }
            return _shaderParam_float_armorR;
        }
    }

    /// <summary>
    /// Each section Image gets its own copy of its material, so SetFloat on this panel changes
    /// neither the shared asset nor other panels. Sections left unassigned keep a null material,
    /// which MaterialUpdate skips.
    /// </summary>
    void Start(){

        if(head != null){

            headM = GameObject.Instantiate(head.material);
            head.material = headM;
        }
        if (torsoC != null){
            torsoCM = GameObject.Instantiate(torsoC.material);
            torsoC.material = torsoCM;
        }
        if (torsoL != null){
            torsoLM = GameObject.Instantiate(torsoL.material);
            torsoL.material = torsoLM;
        }
        if (torsoR != null){
            torsoRM = GameObject.Instantiate(torsoR.material);
            torsoR.material = torsoRM;
        }
        
        if(torsoC_R != null){
            torsoC_RM = GameObject.Instantiate(torsoC_R.material);
            torsoC_R.material = torsoC_RM;
        }
        if (torsoL_R != null){
            torsoL_RM = GameObject.Instantiate(torsoL_R.material);
            torsoL_R.material = torsoL_RM;
        }
        if (torsoR_R != null){
            torsoR_RM = GameObject.Instantiate(torsoR_R.material);
            torsoR_R.material = torsoR_RM;
        }

        if(legL != null){
            legLM = GameObject.Instantiate(legL.material);
            legL.material = legLM;
        }
        if(legR != null){
            legRM = GameObject.Instantiate(legR.material);
            legR.material = legRM;
        }

        if(armL != null){
            armLM = GameObject.Instantiate(armL.material);
            armL.material = armLM; 
        }
        if(armR != null){
            armRM = GameObject.Instantiate(armR.material);
            armR.material = armRM; 
        }

        powerUpPosition = rectTransform.localPosition;
        
        // The offset takes its direction from the panel's local position and keeps only x, scaled
        // by 256. For example, at (300, -200, 0) the normalized x is about 0.83, so the panel
        // moves about 213 units further out on the side it already sits on.
        Vector3 disp = rectTransform.localPosition.normalized;
        disp.y = 0;
        disp.x *= 256;
        rectTransform.Translate(rectTransform.TransformVector(disp),Space.Self);
        shutDownPosition = rectTransform.localPosition;
        

        
        // The panel starts in the shut-down position and slides in once the player's mech has
        // power.
        curPosition = shutDownPosition;

        // The setter acts only on a change, so passing through Doll and then Animated makes sure
        // the image and bars are set before the saved mode is restored. The mode is saved first
        // because every assignment also overwrites globalDisplayMode. If the saved mode is HTAL,
        // the steps run Doll, Animated, HTAL.
        var t = globalDisplayMode;
        displayMode = HTALPanel.DisplayMode.Doll;
        displayMode = HTALPanel.DisplayMode.Animated;
        displayMode = t;

        // This replaces any Image assigned in the inspector with this object's own Image, which
        // Update tints every frame.
        main = gameObject.GetComponent<Image>();
    }

    /// <summary>
    /// The cloned materials belong to this panel alone, so they are destroyed here together with
    /// the name-refresh coroutine.
    /// </summary>
    void OnDestroy()
    {
        if (settingName != null)
            StopCoroutine(settingName);
        DestroyBarMaterial(headM);
        DestroyBarMaterial(torsoCM);
        DestroyBarMaterial(torsoC_RM);
        DestroyBarMaterial(torsoLM);
        DestroyBarMaterial(torsoL_RM);
        DestroyBarMaterial(torsoRM);
        DestroyBarMaterial(torsoR_RM);
        DestroyBarMaterial(armLM);
        DestroyBarMaterial(legLM);
        DestroyBarMaterial(armRM);
        DestroyBarMaterial(legRM);
    }
    static void DestroyBarMaterial(Material m)
    {
        if (m != null)
            Destroy(m);
    }

    
    [Space(10)]
    public Text extras1;
    public Text extras2;
    public Text extras3;

    InputAction selfToggle;
    /// <summary>
    /// Returns false while the interface is busy. The input action is looked up by name on the
    /// first call that gets past that check and is then cached.
    /// </summary>
    bool SelfToggle(){
        if (!MainUI.interfaceBusy){
            if (selfToggle == null)
                selfToggle = Main.reader.inputs.actions["Toggle self damage display"];
                
            return (selfToggle.WasPressedThisFrame());
        }
        return false;
    }

    InputAction otherToggle;
    bool OtherToggle(){
        if (!MainUI.interfaceBusy){
            if (otherToggle == null)
                otherToggle = Main.reader.inputs.actions["Toggle targeted damage display"];
                
            return (otherToggle.WasPressedThisFrame());
        }
        return false;
    }
    
    void Update(){
        // With no subject, the panel adopts the player's variant when one exists and clears the
        // distance text.
        if (subject == null){
            if (reader != null){
                if (reader.playerMech != null){
                    subject = reader.playerMech.variant;
                }
            }
            extras3.text = null;
        }
        else{
            if (subject != null){
                // The toggle key depends on whether the panel shows the player's own mech. Each
                // toggle only swaps Animated and HTAL, so Doll mode is left as it is.
                if (subject.mechUser == reader.playerMech){
                    if (SelfToggle()){
                        if (displayMode == DisplayMode.Animated)
                            displayMode = DisplayMode.HTAL;
                        else if (displayMode == DisplayMode.HTAL)
                            displayMode = DisplayMode.Animated;
                    }
                }
                else{
                    if(OtherToggle()){
                        if (displayMode == DisplayMode.Animated)
                            displayMode = DisplayMode.HTAL;
                        else if (displayMode == DisplayMode.HTAL)
                            displayMode = DisplayMode.Animated;
                    }
                }

                /// BEGIN LOCKSTATUS

                Mech highestThreat = null;
                // Finds the mech that threatens the subject most, skipping threats with no mech
                // owner, the subject itself and non-Clan teams. The comparison is strict, so a
                // priority must be above 0 and ties keep the first entry seen. For example, with
                // threats A 0.4 Clan, B 0.7 non-Clan and C 0.6 Clan, C is chosen.
                float highestThreatPriority = 0f;

                foreach(KeyValuePair<UnitEntity, float> pair in subject.mechUser.threats){
                    if (pair.Key.mechOwner != null)
                    {
                        Mech m = pair.Key.mechOwner;
                        if (m != subject.mechUser)
                        {
                            if (m.iff.teamType == IFF.TeamType.Clan)
                            {
                                if (pair.Value > highestThreatPriority)
                                {
                                    highestThreat = m;
                                    highestThreatPriority = pair.Value;
                                }
                            }
                        }
                    }
                }
                if (highestThreat != null)
                {
                    string text = subject.mechUser.iff.demonym + " " + subject.mechUser.chassis.ToString();
                    text = text + "\nClaimed by " + highestThreat.unit.pilotName;

                    // When a claimant is found, the second extras line shows the subject's name
                    // and the claiming pilot's name.
                    extras2.text = text;
                }

                // Called every frame but starts the refresh coroutine only once.
                StartSetName();

                /// END LOCKSTATUS
            }
            
            
            // Each section passes its location and its own cloned material to MaterialUpdate.
            MaterialUpdate(Critical.ArmorPointLocation.Head, headM, subject );
            
            // Rear torso sections have their own materials and write the rear shader properties.
            MaterialUpdate(Critical.ArmorPointLocation.TorsoC, torsoCM, subject );
            MaterialUpdate(Critical.ArmorPointLocation.TorsoC_B, torsoC_RM, subject );
            MaterialUpdate(Critical.ArmorPointLocation.TorsoL, torsoLM, subject );
            MaterialUpdate(Critical.ArmorPointLocation.TorsoL_B, torsoL_RM, subject );
            MaterialUpdate(Critical.ArmorPointLocation.TorsoR, torsoRM, subject );
            MaterialUpdate(Critical.ArmorPointLocation.TorsoR_B, torsoR_RM, subject );

            MaterialUpdate(Critical.ArmorPointLocation.ArmL, armLM, subject );
            MaterialUpdate(Critical.ArmorPointLocation.ArmR, armRM, subject );
            MaterialUpdate(Critical.ArmorPointLocation.LegL, legLM, subject );
            MaterialUpdate(Critical.ArmorPointLocation.LegR, legRM, subject );

            // The panel is shown only when the subject has a mech and the player's mech exists,
            // has power and is not destroyed. The distance is measured to the main camera and
            // rounded to whole metres.
            bool showItUp = false;

            if (subject.mechUser != null){
                if (reader != null){
                    if (reader.playerMech != null){
                        extras3.text = Mathf.RoundToInt(Vector3.Distance(subject.mechUser.transform.position, Camera.main.gameObject.transform.position)).ToString()+"m";

                        showItUp = (reader.playerMech.power && reader.playerMech.state != Mech.State.Destroyed);

                    }   
                }
            }

            // The panel moves at 1024 units per second, so a 256-unit move takes a quarter of a
            // second.
            if (showItUp)
                curPosition = Vector3.MoveTowards(curPosition, powerUpPosition, Time.deltaTime * 1024f);
            else
                curPosition = Vector3.MoveTowards(curPosition, shutDownPosition, Time.deltaTime * 1024f);
                
            rectTransform.localPosition = curPosition;

            if (subject.mechUser != null){
                // The animated view shows the subject mech's own camera image.
                animated.texture = subject.mechUser.unit.selfCam.selfie;
            }
        }

        // The tint is applied every frame, even while there is no subject.
        main.color = MainUI.HUDcolor1;
        
    }
    /// <summary>
    /// Writes two ratios into a section material. The armor ratio is current armor over the maximum
    /// allowed, scaled by the share of internal structure still intact; the damage ratio is damage
    /// over the maximum allowed. Rear sections write the rear properties. For example, 3 of 12
    /// internals damaged gives a factor of 0.75, and 20 of 40 armor then gives 0.375.
    /// </summary>
    static void MaterialUpdate(Critical.ArmorPointLocation part, Material mat, Variant subject){

        int armid = shaderParam_float_armor;//"_Armor";
        int damageid = shaderParam_float_damage;//"_Damage";

        switch (part){
            default:    
                break;
            case Critical.ArmorPointLocation.TorsoL_B:
            case Critical.ArmorPointLocation.TorsoC_B:
            case Critical.ArmorPointLocation.TorsoR_B:

                armid = shaderParam_float_armorR;//"_ArmorRear";
                damageid = shaderParam_float_damageR;//"_DamageRear";

                break;
        }

        if (mat != null){

            float clnMod = 1 - (subject.GetInternals_Damage(Variant.ArmorPointToMechpart(part))*1f) / (subject.GetInternals_Total(Variant.ArmorPointToMechpart(part))*1f);

            mat.SetFloat(
                armid, 
                    (
                        (subject.GetArmor_Total(part)*1f) / 
                        (subject.MaxAllowedArmorPoints(part) * 1f) 
                    )*clnMod
            );
            mat.SetFloat(
                damageid, 
                (subject.GetDamage_Total(part)*1f) /     
                    (subject.MaxAllowedArmorPoints(part) * 1f) 
            );

            
        }
    }

    /// <summary>
    /// Holds the running name-refresh coroutine, or null before it starts; OnDestroy uses it to
    /// stop the loop.
    /// </summary>
    Coroutine settingName = null;
    void StartSetName(){
        if (settingName == null)
            settingName = StartCoroutine(SettingName());
    }

    /// <summary>
    /// Loops forever and, every 0.25 to 1 second, rewrites the second extras line for AI and
    /// networked subjects using the same demonym and designation as the subject setter.
    /// </summary>
    IEnumerator SettingName(){
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.25f, 1f));

            if (subject != null)
            {
                if (subject.mechUser != null)
                {
                    switch (subject.mechUser.controlMode)
                    {
                        default:
                            break;
                        case UnitEntity.ControlMode.AI:
                        case UnitEntity.ControlMode.Networked:
                            if (extras2 != null)
                            {
                                string desig = subject.mechUser.chassis.ToString();
                                if (Main.reader.playerMech != null)
                                {
                                    desig = Mech.ChassisDesignation(subject.mechUser.chassis, Main.reader.playerMech.iff);
                                }
                                extras2.text = subject.mechUser.iff.demonym + " " + desig;
                            }
                            break;
                    }
                }
            }
        }
    }

    
    /// <summary>
    /// These accessors return the static singletons so the rest of the class can read them as
    /// members.
    /// </summary>
    public MainUI mainUI {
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
