/*
 * Fills a lobby list with one entry for each selectable op point in the area the lobby is showing.
 * Refresh destroys the current entries and instantiates new ones from a template, assigning each
 * entry's op point before its Start runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class ListedNavPointsLobbyUI : MonoBehaviour {

    public MPScreen lobbyUI;

    public ListedNavPoint listEntryTemplate;

    internal List<ListedNavPoint> navs = new List<ListedNavPoint>();

    void Start()
    {

    }

    public void Refresh(){
        // The list is not cleared here. Each destroyed entry removes itself in OnDestroy, which
        // Unity runs after this call has returned.
        for (int n = 0; n < navs.Count; n++){
            Destroy(navs[n].gameObject);
        }
        foreach(AreaAsset op in reader.netBenchWrapper.customAreaAssets.Values){
            if (op.type == AreaAsset.AssetType.OpPoint){
                // Only op points whose shard channel matches the lobby's current area ID are
                // listed.
                if (op.pdu.shardChannel == lobbyUI.area.ID){
                    if (op.selectable){
                        
                        ListedNavPoint entry = Instantiate(listEntryTemplate).GetComponent<ListedNavPoint>();
                        entry.transform.SetParent(this.transform, false);
                        // The copy is activated so it shows even if the template itself is kept
                        // inactive.
                        entry.gameObject.SetActive(true);
                        entry.opPoint = op;
                        navs.Add(entry);
                        
                    }
                }
            }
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
