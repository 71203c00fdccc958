/*
 * Drives one capture point in the scene: Start registers it in reader.opPointNodes and gives it
 * the waypoint mesh, a 60-unit DetectionBubble, a HUD icon with text and a capture circle, then
 * re-registers the capture panel. Each frame Update reads the linked AreaAsset: while it is
 * contested and locally run, mechs inside the bubble push its deployProgress and can claim or
 * neutralize it, and changes are announced through HDock. Update also places the point on the
 * radar and on screen relative to the player mech and camera. The spawn helpers create and
 * register nodes, OnDestroy tears down the UI, and NextOpPoint and PrevOpPoint cycle through a
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Main;
using static MainUI;

public class OpPointNode : MonoBehaviour {
  /// <summary>
  /// Set by the spawn helpers; only NetAILocal runs the capture logic, and only the NetAI modes add
  /// owner and contest lines to the HUD text.
  /// </summary>
  internal UnitEntity.ControlMode controlMode;
  internal AreaAsset localAsset;
  DetectionBubble threshold;
  Image hudIcon;
  Text hudTex;
  Image captureCircle;
  /// <summary>
  /// Progress and owner as they stood at the end of the last contested frame (iffBefore starts at
  /// -1, neutral); the announcements compare against these, so they only update while the asset is
  /// contested.
  /// </summary>
  float contestBefore;
  int iffBefore = -1;
  static Main reader => Main.reader;
  internal MainUI ui => MainUI.mainUI;
  RadarIcon _radarIcon = null;
  /// <summary>
  /// Built lazily on first read; Update clears the cache when its main object is gone, so the next
  /// read builds a new one.
  /// </summary>
  public RadarIcon radarIcon {
    get {
      if(_radarIcon == null) {
        _radarIcon = new RadarIcon(this);
      }
      return _radarIcon;
    }
  }


  void Start() {
    // The spawn helpers have already added the node, so this check keeps it from being listed
    // twice.
    if(!reader.opPointNodes.Contains(this)) {
      reader.opPointNodes.Add(this);
    }
    gameObject.AddComponent<MeshFilter>().mesh = ParticleMachine.waypointMesh;
    gameObject.AddComponent<MeshRenderer>().sharedMaterial = ParticleMachine.waypointMat;
    threshold = gameObject.AddComponent<DetectionBubble>();
    threshold.defaultRadius = 60f;
    // The entry and exit handlers do nothing; Update reads threshold.inside each frame instead.
    threshold.EntryCommands += delegate
    {
    };
    threshold.ExitCommands += delegate
    {
    };
    hudIcon = CreateImageRect(ui.HUD.transform);
    hudIcon.sprite = ui.sprite_HUD_waypointCenter;
    SetRectSizeToSprite(hudIcon);
    hudTex = CreateTextRect(MainUI.ZFont.GetByName(ui.fonts, "wepstring_yellow"), hudIcon.transform);
    hudTex.rectTransform.pivot = new Vector2(0f, 1.5f);
    hudTex.rectTransform.localPosition = Vector2.zero;
    hudTex.raycastTarget = false;
    hudTex.verticalOverflow = VerticalWrapMode.Overflow;
    hudIcon.gameObject.SetActive(true);
    // Starts fully transparent; Update shows it only while the point is deploying and the camera
    // is within 120 units.
    captureCircle = Instantiate(ui.prefabs[26]).GetComponent<Image>();
    captureCircle.rectTransform.SetParent(ui.transform, false);
    captureCircle.color = Color.clear;
    ui.capturePanel.ReRegisterNodes();
  }

  void Update() {
    if(localAsset != null) {
      if(localAsset.deployProgress < 1f) {
        // Spin speed rises with progress: 360 degrees per second at 0, 900 at 0.5, nearly 1440
        // just below 1.
        transform.Rotate(0, Mathf.Lerp(360, 1440, localAsset.deployProgress) * Time.deltaTime, 0, Space.Self);
        Camera mainCam = Camera.main;
        if(mainCam != null) {
          if(Vector3.Distance(mainCam.transform.position, transform.position) < 120f) {
            captureCircle.fillAmount = localAsset.deployProgress;
            captureCircle.color = Color.white;
          } else {
            captureCircle.color = Color.clear;
          }
        }
      } else {
        captureCircle.color = Color.clear;
      }
      if(localAsset.contested) {
        int prevIFF = iffBefore;
        if(controlMode == UnitEntity.ControlMode.NetAILocal) {
          bool stop = false;
          // Each live mech inside moves progress by deltaTime/10, so one mech alone needs 10
          // seconds for a full swing, two of one team need 5, and one friend plus one enemy cancel
          // out.
          foreach(object o in threshold.inside) {
            if(o is Mech mech && mech.state != Mech.State.Destroyed) {
              if(localAsset.iff > -1) {
                if(IFF.teams[localAsset.iff] != mech.iff) {
                  localAsset.deployProgress = Mathf.MoveTowards(localAsset.deployProgress, 0, Time.deltaTime / 10f);
                } else {
                  localAsset.deployProgress = Mathf.MoveTowards(localAsset.deployProgress, 1, Time.deltaTime / 10f);
                }
              } else if(!stop) {
                if(prevIFF == -1) {
                  foreach(KeyValuePair<int, IFF> pair in IFF.teams) {
                    if(pair.Value == mech.iff) {
                      prevIFF = pair.Key;
                      break;
                    }
                  }
                  continue;
                }
                foreach(KeyValuePair<int, IFF> pair in IFF.teams) {
                  if(pair.Value == mech.iff) {
                    if(pair.Key != prevIFF) {
                      prevIFF = -1;
                      stop = true;
                      break;
                    }
                  }
                }

              }
            }
          }
          // Runs after the mech loop, so progress already includes this frame's pushes. Progress
          // at 0 makes the point neutral, while rising to 1 only forces a network update. A point
          // claimed at progress 0 therefore stays owned the next frame only if its owners' pushes
          // outweigh the enemies'.
          if(localAsset.iff > -1) {
            if(contestBefore > 0f && localAsset.deployProgress == 0 || contestBefore == 0f && localAsset.deployProgress == 0f) {
              localAsset.iff = -1;
              localAsset.ForceNetUpdate();
            } else if(contestBefore < 1f && localAsset.deployProgress == 1f) {
              localAsset.ForceNetUpdate();
            }
          } else if(prevIFF != -1) {
            localAsset.iff = prevIFF;
            localAsset.ForceNetUpdate();
          }
        }
        // These announcements run in every control mode, so remote nodes report the changes they
        // see in their AreaAsset too.
        if(iffBefore > -1 && localAsset.iff == -1) {
          HDock.AddEntry(IFF.teams[iffBefore].demonym + " " + MPScreen.OpPointGenericName(localAsset) + " now neutral.", 0F, float.PositiveInfinity);
        } else if(localAsset.iff > -1) {
          if(contestBefore < 1f && localAsset.deployProgress == 1f) {
            HDock.AddEntry(MPScreen.OpPointGenericName(localAsset) + " fully captured by " + IFF.teams[localAsset.iff].title, 0F, float.PositiveInfinity);
          }
        } else if(prevIFF != -1 && contestBefore == 1f && localAsset.deployProgress < 1f) {
          HDock.AddEntry(MPScreen.OpPointGenericName(localAsset) + " being captured by " + IFF.teams[prevIFF].title, 0F, float.PositiveInfinity);
        }
        contestBefore = localAsset.deployProgress;
        iffBefore = localAsset.iff;
      }



      if(reader.playerMech != null) {
        if(reader.ui.radarUI != null && radarIcon != null) {
          // diam is half the radar diameter, its radius. Scaling by radius/range puts a point at
          // exactly radar range on the rim, and the local x and z become the icon's x and y.
          float diam = reader.ui.radarUI.diameter / 2f;
          Vector3 pos = reader.playerMech.mNode.transform.InverseTransformPoint(transform.position);
          pos *= diam / reader.ui.radarUI.range;
          float magnitude = pos.magnitude;
          // Clamped 6 units inside the rim so distant points sit on the edge, while magnitude
          // keeps the unclamped length for the fade below.
          pos = Vector3.ClampMagnitude(new Vector3(pos.x, pos.z, 0), diam - 6f);
          if(radarIcon.main != null) {
            radarIcon.main.transform.localPosition = pos;
          } else {
            // Clearing the cache makes the getter build a new RadarIcon on its next read, which
            // the color line below already does.
            _radarIcon = null;
          }

          Color normal = new Color(1, 1, 1, 0.5f);
          Color rel = new Color(1, 1, 1, 0.125f);
          if(reader.playerMech.selOpPoint == this) {
            normal = Color.white;
            rel = Color.white;
          }
          // Remap of the unclamped magnitude over radius-6 to 1.25 times radius onto 0..1 blends
          // from half alpha toward one-eighth alpha, so points past radar range fade; a selected
          // point stays opaque white either way.
          radarIcon.mainIcon.color = Color.Lerp(normal, rel, Remap(magnitude, diam - 6, diam * 1.25f, 0f, 1f));
        }


        // Positive z in camera space means in front of the camera; the screen point is converted
        // into the HUD's local space and its depth dropped.
        Vector3 screenspace = Camera.main.gameObject.transform.InverseTransformPoint(transform.position);
        Vector3 guispace = Camera.main.WorldToScreenPoint(transform.position);
        guispace = hudIcon.transform.parent.InverseTransformPoint(guispace);
        guispace.z = 0f;
        if(screenspace.z > 0) {
          captureCircle.transform.localPosition = guispace;
        } else {
          // Behind the camera the circle is parked four screen widths to the right, off screen.
          captureCircle.transform.localPosition = new Vector3(Screen.width * 4, 0f, 0f);
        }
        if(reader.playerMech.selOpPoint == this) {
          hudIcon.gameObject.SetActive(true);
          // The icon only moves while in front, so behind the camera it keeps its last on-screen
          // position.
          if(screenspace.z > 0) {
            hudIcon.transform.localPosition = guispace;
          }

          // Whole metres from the player mech; NetAIRemote reuses the NetAILocal case through goto
          // to add the owner name or Neutral, plus Contested.
          string text = Mathf.RoundToInt(Vector3.Distance(reader.playerMech.mNode.transform.position, transform.position)).ToString() + "m";
          switch(controlMode) {
            case UnitEntity.ControlMode.AI:
              break;
            case UnitEntity.ControlMode.Player:
              break;
            case UnitEntity.ControlMode.Empty:
              break;
            case UnitEntity.ControlMode.Networked:
              break;
            case UnitEntity.ControlMode.NetAILocal:
              text += "\n";
              if(localAsset.iff > -1) {
                text += IFF.teams[localAsset.iff].demonym + " " + MPScreen.OpPointGenericName(localAsset);
              } else {
                text += "Neutral";
              }
              if(localAsset.contested) {
                text += "\nContested";
              }
              break;
            case UnitEntity.ControlMode.NetAIRemote:
              goto case UnitEntity.ControlMode.NetAILocal;
            default:
              break;
          }
          hudTex.text = text;
        } else {
          hudIcon.gameObject.SetActive(false);
        }
      }
    }
  }

  /// <summary>
  /// Registers the node at once, before Unity calls Start, and sets localAsset and controlMode
  /// before Start and the first Update run.
  /// </summary>
  internal static OpPointNode SpawnNetAILocal(Vector3 position, AreaAsset cop) {
    OpPointNode opPoint = new GameObject("OpPoint") {
      transform = {
        position = position,
      }
    }.AddComponent<OpPointNode>();
    opPoint.localAsset = cop;
    opPoint.controlMode = UnitEntity.ControlMode.NetAILocal;
    if(!reader.opPointNodes.Contains(opPoint)) {
      reader.opPointNodes.Add(opPoint);
    }
    return opPoint;
  }

  /// <summary>
  /// Same as SpawnNetAILocal but in NetAIRemote mode, which skips the capture logic and only shows
  /// the AreaAsset's state.
  /// </summary>
  internal static OpPointNode SpawnNetAIRemote(Vector3 position, AreaAsset cop) {
    OpPointNode opPoint = new GameObject("OpPoint") {
      transform = {
        position = position,
      }
    }.AddComponent<OpPointNode>();
    opPoint.localAsset = cop;
    opPoint.controlMode = UnitEntity.ControlMode.NetAIRemote;
    if(!reader.opPointNodes.Contains(opPoint)) {
      reader.opPointNodes.Add(opPoint);
    }
    return opPoint;
  }

  /// <summary>
  /// Removes the UI objects the node created and its list entry, then rebuilds the capture panel so
  /// that this node is no longer listed.
  /// </summary>
  void OnDestroy() {
    if(captureCircle != null) {
      Destroy(captureCircle.gameObject);
    }
    reader.opPointNodes.Remove(this);
    Destroy(radarIcon.main.gameObject); _radarIcon = null;
    Destroy(hudIcon.gameObject);
    if(ui.capturePanel.points.TryGetValue(this, out CapturePanelPoint cpp)) {
      Destroy(cpp.gameObject);
    }
    ui.capturePanel.ReRegisterNodes();
  }


  /// <summary>
  /// Returns the node after current, wrapping to nodes[0] when current is last or absent; for
  /// example, [A,B,C] with C gives A. nodes[0] is evaluated up front, so an empty list throws.
  /// </summary>
  internal static OpPointNode NextOpPoint(List<OpPointNode> nodes, OpPointNode current) {
    return nodes.SkipWhile(x => x != current).Skip(1).DefaultIfEmpty(nodes[0]).FirstOrDefault();
  }

  /// <summary>
  /// Returns the node before current, wrapping to the last node when current is first: [A,B,C] with
  /// A gives C, and with B gives A. If current is absent, every node is taken and the last is
  /// returned; an empty list throws.
  /// </summary>
  internal static OpPointNode PrevOpPoint(List<OpPointNode> nodes, OpPointNode current) {
    return nodes.TakeWhile(x => x != current).DefaultIfEmpty(nodes[nodes.Count - 1]).LastOrDefault();
  }
}
