/*
 * Runs one lobby list entry for an op point and its marker on the lobby map. Start creates the
 * marker, placing it by the spawn location's x and z, and gives the entry and the marker the same
 * click handler. A click selects the point only if it is selectable, not already selected and
 * either uncontested or fully deployed; for a point of another team, the player is first asked to
 * change allegiance. Selection waits until the map has started scrolling to centre the marker.
 * Update keeps the label and marker text in step, and OnDestroy removes the entry from the list
 * and destroys its marker.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Events;
using UnityEngine.InputSystem;
public class ListedNavPoint : MonoBehaviour{

    public ListedNavPointsLobbyUI listedUI;

    /// <summary>
    /// Reads and writes the lobby screen's shared selection, so setting it here changes which point
    /// every entry treats as selected.
    /// </summary>
    private AreaAsset selectedOpPoint {
        get {
            return listedUI.lobbyUI.selectedOpPoint;
        }
        set {
            listedUI.lobbyUI.selectedOpPoint = value;
        }
    }

    internal AreaAsset opPoint;

    public Text label;

    public Image icon;

    public Image onMap;


    public Image mapIcon;
    public Text mapLabel;


    void Start(){

        
        onMap = Instantiate(ui.prefabs[9], listedUI.lobbyUI.map.transform, false).GetComponent<Image>();
        // The map is flat, so the spawn location's x and z become the marker's x and y.
        onMap.rectTransform.localPosition = new Vector3(opPoint.spawnLocation.x, opPoint.spawnLocation.z, opPoint.spawnLocation.y);

        mapLabel = onMap.transform.GetChild(0).GetChild(0).GetComponent<Text>();
        mapIcon = onMap.transform.GetChild(1).GetComponent<Image>();

        UnityAction ua = delegate {

            if  (opPoint.selectable)
            {
                if (selectedOpPoint != opPoint)
                {
                    // A contested point can be chosen only once its deploy progress reaches 1;
                    // before that, the player gets a message instead.
                    if (!opPoint.contested || opPoint.contested && opPoint.deployProgress >= 1)
                    {
                    // The op point's team is compared with the team in the player's quick
                    // settings.
                    if (IFF.teams[opPoint.iff].IsAllied(IFF.teams[ui.reader.quickSettings.team])){
                        StartCoroutine(SelectAfter());
                    }else{
                        // Choosing Yes opens the allegiance panel, sets the team picker to the op
                        // point's team and then selects the point; No does nothing.
                        UnityAction uatw = delegate {
                            listedUI.lobbyUI.ShowAllegiancePanel();
                            listedUI.lobbyUI.teams.value = opPoint.iff;
                            StartCoroutine(SelectAfter());
                        };
                        UnityAction uatl = delegate {

                        };
                        MessageBox.QuickDialog(reader.strings[5], uatw, uatl, "Yes", "No");
                    }
                    }
                    else if (opPoint.contested)
                    {

                        MessageBox.QuickMessageBox(reader.strings[3]);
                    }

                    Vector3 spawnPosInfo = opPoint.spawnLocation;

                    // Logs the point's name and spawn coordinates to the console on every click on
                    // a selectable point that is not already selected, including a contested one
                    // that was refused.
                    MainUI.ConsoleAddLine(MPScreen.OpPointGenericName(opPoint) + " "+spawnPosInfo.x.ToString()+","+spawnPosInfo.y.ToString()+","+spawnPosInfo.z.ToString());

                }
            }
            else
            {
                MessageBox.QuickMessageBox(reader.strings[4]);
            }
        };

        gameObject.AddComponent<Button>().onClick.AddListener(ua);
        onMap.gameObject.AddComponent<Button>().onClick.AddListener(ua);
    }


        private Coroutine scrollRutine;
    /// <summary>
    /// Waits for the end of the frame plus 0.025 seconds, stops any scroll still running and starts
    /// a new one, then sets the selection 0.125 seconds later.
    /// </summary>
    private IEnumerator SelectAfter(){
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.025f);
        if (scrollRutine != null){
            StopCoroutine(scrollRutine);
            scrollRutine = null;
        }


        scrollRutine = StartCoroutine(ScrollToPoint(onMap.transform.position));

        yield return new WaitForSeconds(0.125f);

        selectedOpPoint = opPoint;
    }


    /// <summary>
    /// Works out where the map content must be for the marker to sit at the centre of the viewport.
    /// A temporary transform at the content's position is parented to one at the marker, so moving
    /// the parent to the viewport centre carries the child to that content position. The centre is
    /// taken as the viewport's position plus half its width to the right and half its height down,
    /// in world scale.
    /// </summary>
    private IEnumerator ScrollToPoint(Vector3 pos){
        float scale1 = listedUI.lobbyUI.mpMapArea.viewport.TransformVector(Vector3.right).magnitude;

        
        TransformOperator operator1 = TransformOperator.Get();
        TransformOperator operator2 = TransformOperator.Get();

        Transform t1 = operator1.tOperator.transform;
        Transform t2 = operator2.tOperator.transform;

        t1.position = pos;
        t2.position = listedUI.lobbyUI.mpMapArea.content.position;
        t2.SetParent(t1);

        t1.position = listedUI.lobbyUI.mpMapArea.viewport.position + new Vector3(listedUI.lobbyUI.mpMapArea.viewport.rect.width/2, -listedUI.lobbyUI.mpMapArea.viewport.rect.height/2, 0)*scale1;
        
        Vector3 originalPosition = listedUI.lobbyUI.mpMapArea.content.position;

        Vector3 newPosition = t2.position;

        // The temporary transforms are released once both positions have been read.
        operator2.Release();
        operator1.Release();

        yield return null;

        float progress = 0;


        do{

            // Progress rises by 2 per second, so the scroll takes about half a second, eased
            // through Mech.CosWave of progress times 180.
            progress = Mathf.MoveTowards(progress, 1, Time.deltaTime*2);

            listedUI.lobbyUI.mpMapArea.content.position = Vector3.Lerp(originalPosition, newPosition, Mech.CosWave(progress * 180)); 

            yield return new WaitForEndOfFrame();
        }while(progress < 1);

        yield return null;

        // Clearing the handle tells SelectAfter that no scroll is running.
        scrollRutine = null;

        yield break;
    }


        void Update(){

            if (!opPoint.contested || opPoint.contested && opPoint.deployProgress == 1f){

                label.text = MPScreen.OpPointGenericName(opPoint);

            }else{

                label.text = "Contested " + MPScreen.OpPointGenericName(opPoint);

            }

            

            // The marker icon is yellow while this point is selected and otherwise takes the list
            // label's colour.
            if (selectedOpPoint == opPoint){
                mapIcon.color = Color.yellow;
            }else{
                mapIcon.color = label.color;
            }

            mapLabel.text = label.text;

            // The marker's scale is reset to 4 every frame.
            onMap.transform.localScale = Vector3.one * 4;
        }

        void OnDestroy(){
            if (listedUI != null){
                // Removes the entry from the lobby list's collection, which Refresh does not clear
                // on its own.
                listedUI.navs.Remove(this);
            }
            if (onMap != null)
            {
                Destroy(onMap.gameObject);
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
