/*
 * Provides the in-game text console's command handler and an administrator lobby panel drawn with
 * immediate-mode GUI, plus a byte-array concatenation helper. ConsoleExecute splits a typed line
 * into a command word and an argument string and acts on the shared Main.reader state: stage
 * changes, world and texture loading, HUD and mechlab flags, and cheat effects on the player's
 * mech. Every line is then also forwarded to the network wrapper whenever the session is
 * networked. OnGUI is redrawn each GUI pass while an admin is in the multiplayer lobby with no
 * mech lab open. It lists server values, clients, custom areas and their op points, and for admins
 * every persistent data unit (PDU) with a delete control.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public partial class MainUI : MonoBehaviour {

	/// <summary>
	/// Does nothing at all when Main.reader is null. Empty input leaves cmd as given and args
	/// empty, so it matches no case but is still forwarded when networked.
	/// </summary>
	internal static void ConsoleExecute(string command)
	{
		Main r = Main.reader;
		if(r != null)
		{
			string cmd = command;
			string args = "";
			// A null command also skips parsing; switching on a null string matches no case here.
			if(command != null && command != "")
			{
				// comment lines are ignored
				if(command.Substring(0, 1) == "#")
					return;
				// Splits only at the first space, so "cgamez c1,rtexture.zbd" yields cmd "cgamez"
				// and args "c1,rtexture.zbd", and later spaces stay inside args.
				string[] parts = command.Split(new char[]{' '}, 2);
				if(parts.Length <= 2 && parts.Length != 0)
				{
					cmd = parts[0];
					if(parts.Length > 1)
						args = parts[1];
				}
			}
			// Shared reply for every command that needs the local player's mech when none exists.
			string noMech = "No player mech found for this command.";
			switch(cmd)
			{
				// Only takes effect from the main stage; anywhere else the command is silently
				// ignored.
				case "cstart":
					if(r.ui.stage != Stage.Main)
						break;
					r.ui.stage = Stage.PrepareLaunch;
					CloseConsole();
					break;
				case "cgamez":
					if(args == "" || args == null)
					{
						ConsoleAddLine("Incorrect parameters. Provide a zbd folder name (EG c1, c2, t1, etc) and a texture zbd archive name.");
						ConsoleAddLine("Example: cgamez c1,rtexture.zbd");
						break;
					}
					// Splits args at the first comma: "c1,rtexture.zbd" gives world "c1" and
					// archive "rtexture.zbd". Input without a comma is ignored with no message.
					string[] zbd = args.Split(new char[]{','}, 2);
					if(zbd.Length != 2)
						break;
					r.cWorld = zbd[0];
					r.world = ZRoot.GetCachedOrNew(r.cWorld);
					// Textures are loaded only when the world object has none yet, but materials
					// are rebuilt from them on every call.
					if(r.world.zTextures == null)
						r.world.zTextures = Main.LoadTextures(Main.reader.mech3ZbdLocation, zbd[0], zbd[1]);
					r.world.materials = Main.MaterialsFromDotNet(r.world.materialsDotNet, r.world.zTextures);
					break;
				case "adminlogin":
					r.netBenchWrapper.NetAdminLogin(args);
					break;
				case "exit":
					CloseConsole();
					break;
				case "cls":
					if(mainUI != null)
						mainUI.ConsoleCls();
					break;
				case "coord":
					if(r.playerMech != null)
					{
						Vector3 pos = r.playerMech.mNode.transform.position;
						ConsoleAddLine(pos.x + "," + pos.y + "," + pos.z);
						break;
					}
					ConsoleAddLine(noMech);
					break;
				// Cheat commands (this one and the others gated by cheatsAllowed) end silently,
				// with no reply, when cheats are not allowed.
				case "kersnap":
					if(!cheatsAllowed)
						break;
					if(r.playerMech != null)
					{
						// Needs a current target that is a mech; otherwise nothing happens and no
						// message is printed.
						if(r.playerMech.targetUnit == null || r.playerMech.targetUnit.unitType != UnitEntity.UnitType.Mech)
							break;
						r.playerMech.targetUnit.mechOwner.state = Mech.State.Destroyed;
						ConsoleAddLine("Target mech " + r.playerMech.targetUnit.mechOwner.chassis + " destroyed.");
						break;
					}
					ConsoleAddLine(noMech);
					break;
				case "isaid":
					if(!cheatsAllowed)
						break;
					if(r.playerMech != null)
					{
						// Proceeds only when the player has some target selected, although the
						// loop below goes over every mech in r.mechs, not just the target.
						if(r.playerMech.targetUnit == null)
							break;
						foreach(Mech enemy in r.mechs)
						{
							// Enemy status is decided by the player's IFF against each mech's IFF,
							// so allied and neutral mechs are left untouched.
							if(r.playerMech.iff.IsEnemy(enemy.iff))
								enemy.state = Mech.State.Destroyed;
						}
						ConsoleAddLine("All enemy mechs destroyed.");
						break;
					}
					ConsoleAddLine(noMech);
					break;
				case "stockmechsoff":
					Main.reader.loadStockMechs = false;
					ConsoleAddLine("Mechlab will now skip loading stock mechs.");
					break;
				case "stockmechson":
					Main.reader.loadStockMechs = true;
					ConsoleAddLine("Mechlab will now revert to loading stock mechs.");
					break;
				case "debugdamageon":
					Main.reader.debugDamage = true;
					ConsoleAddLine("Inflicted damage now displayed on HUD");
					break;
				case "debugdamageoff":
					Main.reader.debugDamage = false;
					ConsoleAddLine("Inflicted damage display disabled on HUD");
					break;
				// Unlike the explicit on and off commands above, this one flips the current value
				// and prints the new state.
				case "stockmechs":
					Main.reader.loadStockMechs = !Main.reader.loadStockMechs;
					ConsoleAddLine("Mechlab loading stock mechs: " + Main.reader.loadStockMechs);
					break;
				case "debugdamage":
					Main.reader.debugDamage = !Main.reader.debugDamage;
					ConsoleAddLine("Inflicted damage displayed on HUD: " + Main.reader.debugDamage);
					break;
				case "weldatra":
					if(!cheatsAllowed)
						break;
					if(r.playerMech != null)
					{
						r.playerMech.jumpjetFuel = float.PositiveInfinity;
						ConsoleAddLine("Unlimited jumpjets granted.");
						break;
					}
					ConsoleAddLine(noMech);
					break;
				case "tampere":
					if(!cheatsAllowed)
						break;
					if(r.playerMech != null)
					{
						r.playerMech.heat = 0f;
						r.playerMech.iceMode = true;
						ConsoleAddLine("Heat tracking removed.");
						break;
					}
					ConsoleAddLine(noMech);
					break;
				// args is the animation name searched in the current world. If none is found the
				// console stays open and nothing is printed.
				case "animseq":
					AnimDef anim = Main.reader.world.WorldAnimation_FirstOf(args);
					if(anim == null)
						break;
					anim.StartSequences(AnimDef.SeqActivation.Initial);
					CloseConsole();
					break;
				case "closeapp":
					Application.Quit();
					break;
			}
			// Runs after the switch for every command, including ones handled locally or rejected
			// above, so the network layer sees all console input.
			if(r.networked)
				r.netBenchWrapper.ConsoleCommands(cmd, args);
		}
	}

	/// <summary>
	/// The console flag guard means repeated calls start the ConsoleUp coroutine only once; the
	/// flag is cleared right after starting it.
	/// </summary>
	internal static void CloseConsole()
	{
		if(mainUI != null && mainUI.console)
		{
			mainUI.StartCoroutine(mainUI.ConsoleUp());
			mainUI.console = false;
		}
	}

	/// <summary>
	/// Three nested conditions gate the whole panel: lobby stage, no mech lab open, and admin
	/// rights on the network wrapper. Every Begin call below must be matched by its End within the
	/// same pass, or GUILayout reports layout errors.
	/// </summary>
	void OnGUI()
	{
		if(stage == Stage.MultiplayerLobby)
		if(mechLab == null)
		if(reader.netBenchWrapper.admin)
		{
			int w = 576;

			GUI.skin = default2DSkin;
			GUI.backgroundColor = Color.white;

			GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
			GUILayout.BeginHorizontal();
			// The flexible space before the box pushes the panel to the right edge of the screen.
			GUILayout.FlexibleSpace();

			GUILayout.BeginVertical(GUI.skin.box, GUILayout.MinWidth(w));

			// - server settings
			bool pc = reader.commanderMode;
			// Keeps the pre-toggle value so a change made by clicking can be detected after
			// GUILayout.Toggle returns.
			bool bab = pc;
			pc = GUILayout.Toggle(pc, "Commander mode");
			if(bab != pc)
			{
				if(reader.netBenchWrapper.admin)
					reader.commanderMode = pc;
				else
					MessageBox.QuickMessageBox("Administrator privileges required.");
			}
			foreach(KeyValuePair<string, bool> flagz in reader.network.serverFlags)
				GUILayout.Label(flagz.Key + "=" + flagz.Value);

			foreach(KeyValuePair<string, int> intz in reader.network.serverInts)
				GUILayout.Label(intz.Key + "=" + intz.Value);

			GUILayout.Label("Area status:", GUI.skin.customStyles[1]);

			// The scroll position is stored on the instance so it persists between GUI passes.
			GUIscrollPos = GUILayout.BeginScrollView(GUIscrollPos);

			// - client data
			for(int i = 0; i < 1; i ++)
			{
				GUILayout.Space(8);
				GUILayout.BeginVertical(GUI.skin.customStyles[0]);
				GUILayout.BeginHorizontal();
				GUILayout.Label("Enlisted 'MechWarriors:", GUI.skin.customStyles[1]);
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
				GUILayout.Space(48);
				GUILayout.Label("Warrior");
				GUILayout.FlexibleSpace();
				GUILayout.Label("Frags", GUILayout.Width(64f));
				GUILayout.Label("Defeats", GUILayout.Width(64f));
				GUILayout.EndHorizontal();
				// One row per connected client. Frags and Defeats are read from customInt1 and
				// customInt2.
				foreach(NetBenchClient client in reader.network.clients.Values)
				{
					GUILayout.BeginHorizontal();
					GUILayout.Space(48);
					// The local client's row shows the locally configured player name instead of
					// the name held by the network client record.
					if(client.id == reader.network.myClientID)
					{
						GUILayout.Label(reader.quickSettings.playerName);
					}else{
						GUILayout.Label(client.clientName);
					}
					GUILayout.FlexibleSpace();
					GUILayout.Label("" + client.customInt1, GUILayout.Width(64f));
					GUILayout.Label("" + client.customInt2, GUILayout.Width(64f));
					GUILayout.EndHorizontal();
				}
				GUILayout.EndVertical();
			}

			// - op point info
				// - list area status
			Dictionary<int, List<AreaAsset>> funkyListMaker = new Dictionary<int, List<AreaAsset>>();
			// Groups the player's own team's op points by shard channel. A list is created for
			// every channel seen, even when no asset there belongs to the team, which is why empty
			// lists are treated as null below.
			foreach(AreaAsset aa in reader.netBenchWrapper.customAreaAssets.Values)
			{
				List<AreaAsset> lst = null;
				funkyListMaker.TryGetValue(aa.pdu.shardChannel, out lst);
				if(lst == null)
				{
					lst = new List<AreaAsset>();
					funkyListMaker.Add(aa.pdu.shardChannel, lst);
				}
				if(aa.iff == reader.quickSettings.team)
					lst.Add(aa);
			}

			foreach(CustomAreaData customA in reader.netBenchWrapper.customAreas.Values)
			{
				bool k = true;
				// Hidden areas are skipped only for non-admin viewers.
				if(!reader.netBenchWrapper.admin)
				if(customA.hidden)
					k = false;
				if(k)
				{
					List<AreaAsset> opPoints = null;
					funkyListMaker.TryGetValue(customA.ID, out opPoints);
					if(opPoints != null)
					if(opPoints.Count == 0)
						opPoints = null;

						// Runs for every shown area; the if above governs only the assignment to
						// null.
						GUILayout.Space(8);
					GUILayout.BeginVertical(GUI.skin.customStyles[0]);
					GUILayout.BeginHorizontal();
					// Hot-drop areas offer a direct Launch only when the team has no op points
					// there; otherwise launching happens from the op point rows below.
					if(customA.hotDrop)
					{
						GUILayout.Label(""+customA.ID + " " + customA.name, GUI.skin.customStyles[1]);
						GUILayout.FlexibleSpace();
						if(opPoints == null)
						if(GUILayout.Button("Launch"))
						{
							reader.netBenchWrapper.JoinRoom(customA.ID);

							// send mechs to this server
							LaunchMP(customA);
						}
					}else{
						GUILayout.Label(""+customA.ID + " " + customA.name, GUI.skin.customStyles[1]);
						GUILayout.FlexibleSpace();

						// timeout counter
						string t = "00:00";
						// Life in seconds is split by 60: a life of 125 gives s = 2 and m = 5,
						// shown as "2:5" with no zero padding.
						int lm = (int)customA.pdu.life;
						int s = (int)((int)customA.pdu.life / 60);
						int m = lm - (s * 60);
						t = s + ":" + m;
						if(!customA.launched)
							GUILayout.Label("Deploying (" + t + ")", GUI.skin.customStyles[1]);
						else
							GUILayout.Label("Launched (" + t + ")", GUI.skin.customStyles[1]);

						// join/start

						var lc = reader.netBenchWrapper.localClient;
						if(lc != null)
						{
							if(!customA.launched)
							{
								// The local client's customInt3 is compared with the area ID. A
								// different value offers Join; an equal value offers Launch only
								// to the client that owns the area's PDU, which then marks the
								// area launched and rebroadcasts it.
								if(lc.customInt3 != customA.ID)
								{	if(GUILayout.Button("Join")){
										reader.netBenchWrapper.JoinRoom(customA.ID);
									}
								} else if(customA.pdu.owner == reader.network.myClientID)
								if(GUILayout.Button("Launch"))
								{
									// send mechs to this server
									LaunchMP(customA);

									customA.launched = true;
									customA.RepackageAndSend();
								}
							}else{
								// Once launched, only clients whose customInt3 matches this area
								// can launch into it.
								if(lc.customInt3 == customA.ID)
								if(GUILayout.Button("Launch"))
								{
									// send mechs to this server
									LaunchMP(customA);
								}
							}
						}
						// The delete button is offered only to the client that owns the area's
						// PDU.
						if(customA.pdu.owner == reader.network.myClientID)
						if(GUILayout.Button("X"))
						{
							reader.netBenchWrapper.RemoveCustomArea(customA);
						}
					}

					// Admins toggle an area's hidden flag; "oo" hides and "--" unhides, each
					// change rebroadcast with RepackageAndSend.
					if(reader.netBenchWrapper.admin)
					{
						if(!customA.hidden)
						{
							if(GUILayout.Button("oo"))
							{
								customA.hidden = true;
								customA.RepackageAndSend();
							}
						}else{
							if(GUILayout.Button("--"))
							{
								customA.hidden = false;
								customA.RepackageAndSend();
							}
						}
					}

					GUILayout.EndHorizontal();


					if(opPoints != null)
					{
						GUILayout.Space(8);
						GUILayout.Label("OP Points:");

						foreach(var opSp in opPoints)
						{
							IFF ft = IFF.teams[opSp.iff];
							GUILayout.BeginHorizontal();
							if(opSp.iff == reader.quickSettings.team)
							{

								GUILayout.Space(48);
								GUILayout.Label(ft.demonym + " " + MPScreen.OpPointGenericName(opSp.nameIndex, IFF.TeamType.InnerSphere), GUI.skin.customStyles[1]);
								GUILayout.FlexibleSpace();
								if(GUILayout.Button("Launch"))
								{
									// The chosen op point is stored before joining the room and
									// launching, so LaunchMP runs with the selection already set.
									reader.netBenchWrapper.selectedStartOpPoint = opSp;
									// join room
									reader.netBenchWrapper.JoinRoom(customA.ID);
									// then launch game
									LaunchMP(customA);
								}
							}
							GUILayout.EndHorizontal();
						}

						GUILayout.Space(18);
					}


					// - list players in this area
					foreach(NetBenchClient client in reader.network.clients.Values)
					{
						// A client is listed under an area when it is on that area's shard
						// channel, or when it is on channel 0 with customInt3 set to the area ID.
						if(client.shardChannel == customA.ID || (client.shardChannel == 0 && client.customInt3 == customA.ID))
						{
							GUILayout.BeginHorizontal();
							GUILayout.Space(48);
							if(client.id == reader.network.myClientID)
							{
								GUILayout.Label(reader.quickSettings.playerName);
							}else{
								GUILayout.Label(client.clientName);
							}
							GUILayout.EndHorizontal();
						}
					}

					// - list custom aspawners in this area
					foreach(CustomAreaMechSpawner ca in reader.netBenchWrapper.customAMekSpawn.Values)
					{
						if(ca.pdu.shardChannel == customA.ID)
						{
							GUILayout.BeginHorizontal();
							GUILayout.Space(48);
							GUILayout.Label(IFF.teams[ca.iff].demonym + " " + ca.chassis, GUI.skin.customStyles[1]);
							GUILayout.EndHorizontal();
						}
					}



					GUILayout.EndVertical();
				}
			}

			if(reader.netBenchWrapper.admin)
			{
				
				// The count shown is taken from reader.network, while the list below is built from
				// netBenchWrapper.netBench.
				int recc = reader.network.persistentData.Count;
				GUILayout.Label("" + recc + " PDUs in server", GUI.skin.customStyles[1]);
				GUILayout.BeginVertical(GUI.skin.customStyles[0]);

				// Starts with every PDU; each section below removes the PDUs it displays, so
				// whatever remains at the end is listed raw as unrecognised data.
				var serverStuff = new List<NetBenchPersistentData>();
				foreach(NetBenchPersistentData pdu in reader.netBenchWrapper.netBench.persistentData.Values)
				{
					serverStuff.Add(pdu);
				}

				foreach(CustomAreaMechSpawner ca in reader.netBenchWrapper.customAMekSpawn.Values)
				{
					GUILayout.BeginHorizontal();
					serverStuff.Remove(ca.pdu);

					// A deployedBy of -1 shows a plain label; any other value shows the deployer
					// ID as a button that calls TakeOverByID(-1).
					if(ca.deployedBy == -1)
					{
						GUILayout.Label(" " + ca.pdu.id + " " + ca.variantName, GUI.skin.customStyles[1]);
					}else{
						if(GUILayout.Button("" + ca.deployedBy))
						{
							ca.TakeOverByID(-1);
						}
						GUILayout.Label(" " + ca.pdu.id + " " + ca.variantName, GUI.skin.customStyles[1]);
					}

					GUILayout.FlexibleSpace();

					if(GUILayout.Button("X"))
					{
						// Deletion is requested by sending the PDU id, converted to bytes, as a
						// PersistentDataRemove packet, rather than by removing local state
						// directly.
						reader.network.SendReliableFile(new NetBenchPacket{msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = System.BitConverter.GetBytes(ca.pdu.id), from = reader.network.myClientID}, 1);
					}
					GUILayout.EndHorizontal();
				}

				if(reader.netBenchWrapper.customAreaAssets.Count > 0)
				{
					GUILayout.Space(10);
				}
				// Unlike the list above, this grouping keeps op points from every team.
				Dictionary<int, List<AreaAsset>> ordered = new Dictionary<int, List<AreaAsset>>();
				foreach(AreaAsset aa in reader.netBenchWrapper.customAreaAssets.Values)
				{
					List<AreaAsset> lst = null;
					if(!ordered.TryGetValue(aa.pdu.shardChannel, out lst))
					{
						lst = new List<AreaAsset>();
						ordered.Add(aa.pdu.shardChannel, lst);
					}
					lst.Add(aa);
				}

				foreach(var opZ in ordered)
				{
					GUILayout.Label("Area " + opZ.Key + " Op Points:");
					foreach(AreaAsset aaZ in opZ.Value)
					{
						GUILayout.BeginHorizontal();
						serverStuff.Remove(aaZ.pdu);
						string ord = "Neutral";
						// Negative iff shows "Neutral". An index with no team entry throws, and
						// the catch turns that into "NULL".
						if(aaZ.iff > -1)
						{
							try
							{
								ord = IFF.teams[aaZ.iff].shortName;
							}
							catch{
								ord = "NULL";
							}
						}

						if(aaZ.deployedBy > -1)
						{
							// The reset restores the original team, sets progress back to 0.5 and
							// releases the deployment with TakeOverByID(-1).
							if(GUILayout.Button("R"))
							{
								aaZ.iff = aaZ.iffOriginal;
								aaZ.deployProgress = 0.5f;
								aaZ.TakeOverByID(-1);
							}
						}

						var nan = MPScreen.OpPointGenericName(aaZ);
						// Shows "s" while the op point is selectable and "n" when it is not;
						// clicking flips the flag and pushes a network update.
						if(aaZ.selectable)
						{
							if(GUILayout.Button("s"))
							{
								aaZ.selectable = false;
								aaZ.ForceNetUpdate();
							}
						}else{
							if(GUILayout.Button("n"))
							{
								aaZ.selectable = true;
								aaZ.ForceNetUpdate();
							}
						}

						if(!aaZ.contested)
						{
							GUILayout.Label(ord + " (static) " + nan, GUI.skin.customStyles[1]);
						}else{
							// Progress is shown as a rounded percentage, so 0.5 reads "50% taken".
							// When the owner differs from the original team, the team name becomes
							// a button that restores it.
							if(aaZ.iff == aaZ.iffOriginal)
							{	GUILayout.Label(ord + " (" + Mathf.RoundToInt(aaZ.deployProgress * 100) + "% taken) " + nan, GUI.skin.customStyles[1]);
							}else{
								if(GUILayout.Button(ord))
								{
									aaZ.iff = aaZ.iffOriginal;
									aaZ.deployProgress = 0.5f;
									aaZ.ForceNetUpdate();
								}
								GUILayout.Label(" (" + Mathf.RoundToInt(aaZ.deployProgress * 100) + "% taken) " + nan, GUI.skin.customStyles[1]);
							}
						}

						GUILayout.FlexibleSpace();

						if(GUILayout.Button("X"))
						{
							reader.network.SendReliableFile(new NetBenchPacket{msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = System.BitConverter.GetBytes(aaZ.pdu.id), from = reader.network.myClientID}, 1);
						}
						GUILayout.EndHorizontal();
					}

					GUILayout.Space(10);
				}
				


				if(reader.netBenchWrapper.netZNodes.Count > 0)
				{
					GUILayout.Space(10);
				}

				foreach(var dict in reader.netBenchWrapper.netZNodes)
				{
					foreach(KeyValuePair<string, NetworkedZNodeState> nzKvp in dict.Value)
					{
						NetworkedZNodeState nz = nzKvp.Value;
						GUILayout.BeginHorizontal();
						serverStuff.Remove(nz.pdu);
						GUILayout.Label(nz.pdu.id + " (shard " + dict.Key + "/" + nzKvp.Key + ") " + nz.pdu.id, GUI.skin.customStyles[1]);
						GUILayout.FlexibleSpace();
						// While flushingPDUS is set, no delete buttons are drawn for node states.
						if(!reader.netBenchWrapper.flushingPDUS)
						if(GUILayout.Button("X"))
						{
							reader.network.SendReliableFile(new NetBenchPacket{msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = System.BitConverter.GetBytes(nz.pdu.id), from = reader.network.myClientID}, 1);
						}
						GUILayout.EndHorizontal();
					}
					if(dict.Value.Count > 0)
					{
						GUILayout.BeginHorizontal();
						GUILayout.FlexibleSpace();
						
						
						

						if(!reader.netBenchWrapper.flushingPDUS)
						{	
							// Marks every node state in this shard for deletion first, then runs a
							// single cleanup pass over the marked list.
							if(GUILayout.Button("Clear all"))
							{
								foreach(KeyValuePair<string, NetworkedZNodeState> kvp in dict.Value)
								{
									reader.netBenchWrapper.MarkForDeletion(kvp.Value.pdu);
								}
								reader.netBenchWrapper.PDUList_Cleanup();
							}
						}else{
							// A placeholder button with no action, shown in place of "Clear all"
							// while PDUs are being flushed.
							if(GUILayout.Button("Restoring..."))
							{
							}
						}
						GUILayout.EndHorizontal();
						GUILayout.Space(12);
					}
				}

				if(reader.netBenchWrapper.customAreas.Count > 0)
				{
					GUILayout.Space(10);
				}

				foreach(KeyValuePair<int, CustomAreaData> kvp in reader.netBenchWrapper.customAreas)
				{
					GUILayout.BeginHorizontal();
					serverStuff.Remove(kvp.Value.pdu);
					GUILayout.Label(kvp.Value.ID + " (PDU shard " + kvp.Value.pdu.id + ") " + kvp.Value.name, GUI.skin.customStyles[1]);
					GUILayout.FlexibleSpace();
					// During a flush, area deletion is replaced by an inert "Wait..." button.
					if(!reader.netBenchWrapper.flushingPDUS)
					{
						if(GUILayout.Button("X"))
						{
							reader.netBenchWrapper.RemoveCustomArea(kvp.Value);
						}
					}else{
						if(GUILayout.Button("Wait..."))
						{
						}
					}
					GUILayout.EndHorizontal();
				}

				if(serverStuff.Count > 0)
				{
					GUILayout.Space(10);
				}

				foreach(NetBenchPersistentData pdu in serverStuff)
				{
					GUILayout.BeginHorizontal();
					// Each leftover PDU's data0 is deserialised only to display the runtime type
					// of its payload.
					object p = reader.netBenchWrapper.netBench.DeserializeData(pdu.data0);

					GUILayout.Label("" + pdu.shardChannel + "/" + "pdu? " + p.GetType() + " " + pdu.id, GUI.skin.customStyles[1]);
					GUILayout.FlexibleSpace();
					if(GUILayout.Button("X"))
					{
						reader.network.SendReliableFile(new NetBenchPacket{msgType = NetBenchPacket.MessageType.PersistentDataRemove, data1 = System.BitConverter.GetBytes(pdu.id), from = reader.network.myClientID}, 1);
					}
					GUILayout.EndHorizontal();
				}

				GUILayout.EndVertical();
			}


			GUILayout.EndScrollView();

			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();

			GUILayout.EndArea();
		}
	}

	/// <summary>
	/// Concatenates the arrays in list order, so [1,2] and [3] give [1,2,3]. A null list returns
	/// null, an empty list returns an empty array, and a null element makes AddRange throw
	/// ArgumentNullException.
	/// </summary>
	public static byte[] JoinArray(List<byte[]> arrays)
	{
		if(arrays == null)
			return null;
		List<byte> joined = new List<byte>();
		foreach(byte[] arr in arrays)
			joined.AddRange(arr);
		return joined.ToArray();
	}
}
