/*
 * Runs the multiplayer lobby screen: chat, team choice and relations, the player's four mech
 * slots, the list of connected players grouped by area, the scoreboard, the area map preview with
 * its launch button, and the server year and building-restore actions. One instance at a time is
 * reachable through the static main, which CreateLobbyUI sets and OnDestroy clears together with
 * the static playerListEntries shared by the list methods. Start wires the controls only when
 * networked and schedules a delayed first refresh. Update then copies names, teams and tonnage
 * into the UI every frame. Setting area rebuilds the map, replaces the launch handler and joins
 * that area's room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MPScreen : MonoBehaviour
{
	/// <summary>
	/// One row of the lobby player list, either a player or an area heading that groups the players
	/// under it; tab is the row object that a list refill destroys.
	/// </summary>
	public class PlayerListEntry
	{
		public enum EntryType
		{
			Player,
			AreaLabel
		}

		public EntryType entryType;

		public GameObject tab;

		public Text text;

		public Image teamIcon;

		/// <summary>
		/// Starts at -1, so the first assignment of any other team number draws the icon; a client
		/// whose team is -1 never gets one.
		/// </summary>
		private int _team = -1;

		public int team
		{
			get
			{
				return _team;
			}
			set
			{
				// Update assigns the team every frame, so returning on an unchanged value keeps
				// the icon lookup and tooltip creation to real changes; area labels never take a
				// team.
				if (entryType != EntryType.Player || value == _team)
				{
					return;
				}
				_team = value;
				if (MPScreen.main != null)
				{
					for (int i = 0; i < MPScreen.main.insignias.childCount; i++)
					{
						// The insignia child at index N is the icon for team N; a team number at
						// or beyond the child count changes neither the icon nor the tooltip.
						if (i == team)
						{
							Transform child = MPScreen.main.insignias.GetChild(i);
							if (child != null)
							{
								teamIcon.sprite = child.gameObject.GetComponent<Image>().sprite;
								RectTransformToolTip.Create(IFF.teams[value].demonym + " player", tab.GetComponent<RectTransform>(), default(Vector3));
							}
						}
					}
				}
			}
		}
	}

	public static MPScreen main;

	/// <summary>
	/// Keyed by client; area headings use a fresh NetBenchClient as key so their tabs sit in the
	/// same map and are destroyed by the next refill, while Update skips them by entry type.
	/// </summary>
	public static Dictionary<NetBenchClient, PlayerListEntry> playerListEntries = new Dictionary<NetBenchClient, PlayerListEntry>();

	public Text relations;

	public UnityEngine.UI.Button selectTeam;

	public GameObject allegiancePanel;

	public GameObject scoreBoardParent;

	public Image scoreBoard;

	public ScrollRect enemiesList;

	public ScrollRect alliesList;

	public Text teamEntry;

	public RectTransform insignias;

	public Text teamInfo;

	public Text mapDetails;

	public UnityEngine.UI.Button strDataClear;

	public ListedNavPointsLobbyUI listedNavsList;

	public Text year;

	public Image dateSliderScreen;

	public UnityEngine.UI.Slider dateSlider;

	public Text dateHandleText;

	public Image serverLogo;

	public Text yourMechsTitle;

	public Text chatLog;

	public Text mpPlayerListArea;

	public GameObject mpPlayerListName;

	public InputField chatInput;

	public ScrollRect mpChatContainer;

	public ScrollRect mpPlayerListUI;

	public ScrollRect mpPlayerMechList;

	public ScrollRect mpMapArea;

	public Dropdown teams;

	public Dropdown worlds;

	public UnityEngine.UI.Button backButton;

	public UnityEngine.UI.Button launchButton;

	private CustomAreaData _area;

	/// <summary>
	/// Cleared whenever a new area is set; the launch handler requires it before joining an area
	/// that has op points.
	/// </summary>
	internal AreaAsset selectedOpPoint;

	internal Image map;

	/// <summary>
	/// Holds the pending refill so a newer request can stop it and restart the wait.
	/// </summary>
	private Coroutine refillPlayerList_rutine;

	private List<Text> enemyTeamsListed = new List<Text>();

	private List<Text> alliedTeamsListed = new List<Text>();

	private List<RectTransform> playerScores = new List<RectTransform>();

	/// <summary>
	/// Non-null while a restore run is in progress, which blocks a second one.
	/// </summary>
	private Coroutine clearingStructures;

	/// <summary>
	/// Non-null during the cooldown after the year slider is opened.
	/// </summary>
	private Coroutine waitingForYearChange;

	public MainUI ui
	{
		get
		{
			return MainUI.mainUI;
		}
	}

	public MainUI.MechLab mechLab
	{
		get
		{
			return ui.mechLab;
		}
		set
		{
			ui.mechLab = value;
		}
	}

	public Main reader => Main.reader;

	public bool networked => reader.networked;

	public void ShowAllegiancePanel()
	{
		allegiancePanel.SetActive(value: true);
	}

	public void HideAllegiancePanel()
	{
		allegiancePanel.SetActive(value: false);
	}

	public void ShowScoreboard()
	{
		scoreBoardParent.SetActive(value: true);
		UpdateScores();
	}

	public void HideScoreboard()
	{
		scoreBoardParent.SetActive(value: false);
	}

	/// <summary>
	/// Builds the lobby from prefabs[8] only once, parents it to the multiplayer setup page and
	/// places it one UI width to the right, the same offset Update keeps applying each frame.
	/// </summary>
	public static void CreateLobbyUI()
	{
		if (main == null)
		{
			GameObject lobby = UnityEngine.Object.Instantiate(MainUI.mainUI.prefabs[8]);
			lobby.transform.SetParent(MainUI.mainUI.page_MultiplayerSetup, worldPositionStays: false);
			lobby.transform.localPosition = new Vector3(MainUI.uiWidth, 0f, 0f);
			main = lobby.GetComponent<MPScreen>();
			MainUI.SetRectSize(lobby.transform as RectTransform, MainUI.uiWidth, MainUI.uiHeight);
		}
	}

	/// <summary>
	/// In a game that isn't networked none of the controls is wired and no refresh is scheduled.
	/// </summary>
	private void Start()
	{
		if (networked)
		{
			chatInput.onSubmit.AddListener(delegate(string _)
			{
				// Empty submissions are ignored; the message is sent to everyone, echoed locally
				// under the player's own name, and the field is cleared without firing its
				// callbacks and refocused for the next line.
				if (chatInput.text.Length > 0)
				{
					reader.netBenchWrapper.SendChatAll(chatInput.text);
					Text log = chatLog;
					log.text = log.text + "\n< " + reader.quickSettings.playerName + " to all > \n" + chatInput.text;
					chatInput.SetTextWithoutNotify("");
					chatInput.ActivateInputField();
					ScrollChatAfter();
				}
			});
			// The team dropdown is built only when uriData is null. The chosen index is stored as
			// the team number and the stored team is used as the starting index, so option i must
			// correspond to team key i in the order of IFF.teams.Values.
			if (NetWrapper.uriData == null)
			{
				teams.ClearOptions();
				List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
				Dropdown.OptionData option = null;
				foreach (IFF team in IFF.teams.Values)
				{
					option = new Dropdown.OptionData(team.demonym);
					options.Add(option);
				}
				teams.AddOptions(options);
				teams.SetValueWithoutNotify(reader.quickSettings.team);
				teams.onValueChanged.AddListener(delegate(int _)
				{
					reader.quickSettings.team = teams.value;
					// After the team is stored and the change is sent, the area list and the
					// relations panel are rebuilt, because both depend on the local team.
					reader.netBenchWrapper.NotifyTeamChange(-2);
					ui.AreaListMP_Refresh();
					UpdateRelations();
				});
			}
			FillMechList();
			dateSlider.onValueChanged.AddListener(delegate(float _)
			{
				dateHandleText.text = dateSlider.value.ToString();
			});
			RectTransformToolTip.Create("Restore all buildings", strDataClear.transform as RectTransform, default(Vector3));
			backButton.onClick.AddListener(delegate
			{
				BackToLobby();
			});
			// The first refresh is delayed rather than run now.
			StartCoroutine(FirstUpdateDelayed());
		}
	}

	/// <summary>
	/// Builds one clickable row per slot 0 to 3 of Main.variantSelection, with the chassis icon and
	/// the full variant name; clear destroys existing rows first so the list can be rebuilt.
	/// </summary>
	internal void FillMechList(bool clear = false)
	{
		if (clear)
		{
			foreach (Transform item in mpPlayerMechList.content)
			{
				UnityEngine.Object.Destroy(item.gameObject);
			}
		}
		MainUI.ZFont font = MainUI.ZFont.GetByName(ui.fonts, "main_darkgreen");
		// Rows share the list height less three margins. For a uiHeight of 1080: listHeight 540,
		// (540 - 96) / 4 = 111 per row. For 400: listHeight clamps to 290, (290 - 96) / 4 = 48.5,
		// raised to the 54 minimum.
		float listHeight = Mathf.Max(290f, MainUI.uiHeight / 2f);
		int margin = 32;
		int rows = 4;
		float rowHeight = Mathf.Max((listHeight - (float)(margin * 3)) / (float)rows, 54f);
		List<Image> tempIconList = new List<Image>();
		List<Text> tempTextList = new List<Text>();
		for (int i = 0; i < 4; i++)
		{
			RectTransform rectTransform = MainUI.CreateImageRect(mpPlayerMechList.content).rectTransform;
			MainUI.SetRectSize(rectTransform, 128f, rowHeight);
			rectTransform.GetComponent<Image>().color = Color.clear;
			HorizontalLayoutGroup horizontalLayoutGroup = rectTransform.gameObject.AddComponent<HorizontalLayoutGroup>();
			horizontalLayoutGroup.childForceExpandHeight = false;
			horizontalLayoutGroup.childForceExpandWidth = false;
			horizontalLayoutGroup.childControlWidth = false;
			horizontalLayoutGroup.childControlHeight = false;
			horizontalLayoutGroup.padding.left = 16;
			horizontalLayoutGroup.padding.right = 16;
			horizontalLayoutGroup.spacing = 16f;
			horizontalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
			Image image = MainUI.CreateImageRect(rectTransform);
			string chasIconName = "icon_notmech_green";
			bool hasMech = false;
			// Any exception here, for example a slot missing from variantSelection, is swallowed
			// and leaves the row with no sprite and the text "None"; chassis games other than the
			// three cases also leave hasMech false.
			try
			{
				switch (Mech.ChassisFromGame(Main.variantSelection[i].chassis))
				{
				case Mech.ChassisGame.Mech3:
				case Mech.ChassisGame.PM:
					chasIconName = MainUI.MechIcon_Yellow(Main.variantSelection[i].chassis);
					hasMech = true;
					image.sprite = ui.cachedSprites.GetByName(chasIconName);
					break;
				case Mech.ChassisGame.UnMech3:
					image.sprite = reader.GetNewMechDFN(Main.variantSelection[i].chassis).icons[1];
					hasMech = true;
					break;
				}
			}
			catch
			{
			}
			image.raycastTarget = false;
			MainUI.SetRectSizeToSprite(image);
			tempIconList.Add(image);
			Text text = MainUI.CreateTextRect(font, rectTransform);
			text.raycastTarget = false;
			if (hasMech)
			{
				string variantName = FullVariantName(Main.variantSelection[i]);
				text.text = variantName;
			}
			else
			{
				text.text = "None";
			}
			text.alignment = TextAnchor.MiddleLeft;
			tempTextList.Add(text);
			// Copies the loop index so each click handler keeps its own slot instead of the final
			// value of i.
			int thisIndex = i;
			rectTransform.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate
			{
				// Opens a mech lab for this slot only when none is open and the screen is in the
				// lobby stage.
				if (mechLab == null && ui.stage == MainUI.Stage.MultiplayerLobby)
				{
					Main.lastMechlabVariant = Main.variantSelection[thisIndex];
					mechLab = new MainUI.MechLab(Main.lastMechlabVariant, thisIndex);
					// When the mech lab closes, every row's icon and name are refreshed from
					// variantSelection and all slots are saved as usermechs.json under
					// persistentDataPath; any failure in refresh or save is ignored.
					mechLab.CloseDelegate += delegate
					{
						try
						{
							int index = 0;
							// index walks in step with tempIconList, so icon k and text k always
							// describe slot k.
							foreach (Image icon in tempIconList)
							{
								switch (Mech.ChassisFromGame(Main.variantSelection[index].chassis))
								{
								case Mech.ChassisGame.Mech3:
								case Mech.ChassisGame.PM:
									chasIconName = MainUI.MechIcon_Yellow(Main.variantSelection[index].chassis);
									icon.sprite = ui.cachedSprites.GetByName(chasIconName);
									break;
								case Mech.ChassisGame.UnMech3:
									icon.sprite = reader.GetNewMechDFN(Main.variantSelection[index].chassis).icons[1];
									break;
								}
								MainUI.SetRectSizeToSprite(icon);
								tempTextList[index].text = FullVariantName(Main.variantSelection[index]);
								index++;
							}
							List<UserMechListEntry> entries = new List<UserMechListEntry>();
							Variant[] selection = Main.variantSelection;
							foreach (Variant variant in selection)
							{
								entries.Add(new UserMechListEntry(variant.chassis, variant.name));
							}
							UserMechList userMechList = new UserMechList();
							userMechList.variants = entries.ToArray();
							File.WriteAllText(Application.persistentDataPath + "/usermechs.json", JsonUtility.ToJson(userMechList));
						}
						catch
						{
						}
					};
				}
			});
		}
	}

	/// <summary>
	/// The scroll is deferred through Invoke so it runs after the chat text has been appended;
	/// ScrollAfter then sets the normalized position to 0, the bottom of the log.
	/// </summary>
	internal void ScrollChatAfter()
	{
		Invoke("ScrollAfter", 0.001f);
	}

	/// <summary>
	/// The lobby object is destroyed two seconds after the UI returns, and OnDestroy then clears
	/// the shared static state.
	/// </summary>
	public static void BackToLobby()
	{
		if (!Main.minimal && !(main == null))
		{
			main.ui.BackFromLobby();
			UnityEngine.Object.Destroy(main.gameObject, 2f);
		}
	}

	/// <summary>
	/// Waits for the end of the frame plus one second before the first area, player, relations and
	/// year refresh.
	/// </summary>
	private IEnumerator FirstUpdateDelayed()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForSeconds(1f);
		ui.AreaListMP_Refresh();
		PlayerListMP_Refill();
		UpdateRelations();
		UpdateYear();
	}

	/// <summary>
	/// Rebuilds the enemy and ally labels and the team description for the locally chosen team,
	/// destroying the previous labels first so repeated calls don't stack them.
	/// </summary>
	private void UpdateRelations()
	{
		if (Main.minimal)
		{
			return;
		}
		IFF myTeam = IFF.teams[ui.reader.quickSettings.team];
		relations.text = "Your banner: " + myTeam.title;
		foreach (Text enemyLabel in enemyTeamsListed)
		{
			UnityEngine.Object.Destroy(enemyLabel.gameObject);
		}
		enemyTeamsListed.Clear();
		foreach (Text allyLabel in alliedTeamsListed)
		{
			UnityEngine.Object.Destroy(allyLabel.gameObject);
		}
		alliedTeamsListed.Clear();
		List<IFF> enemies = new List<IFF>();
		List<IFF> allies = new List<IFF>();
		// A team is tested for enmity first, so one that is both enemy and ally lands only in
		// enemies.
		foreach (KeyValuePair<int, IFF> team in IFF.teams)
		{
			if (team.Value.IsEnemy(myTeam))
			{
				enemies.Add(team.Value);
			}
			else if (team.Value.IsAllied(myTeam))
			{
				allies.Add(team.Value);
			}
		}
		// The fallback messages are placed where the teamEntry template sits and tracked as enemy
		// labels so the next rebuild removes them.
		if (enemies.Count == 0 && allies.Count == 0)
		{
			if (myTeam.shortName == "comstar")
			{
				Text entry = UnityEngine.Object.Instantiate(teamEntry.gameObject).GetComponent<Text>();
				entry.rectTransform.SetParent(teamEntry.transform.parent, worldPositionStays: false);
				entry.text = "None. They are all potential investment opportunities.";
				enemyTeamsListed.Add(entry);
				entry.gameObject.SetActive(value: true);
			}
			else
			{
				Text entry = UnityEngine.Object.Instantiate(teamEntry.gameObject).GetComponent<Text>();
				entry.rectTransform.SetParent(teamEntry.transform.parent, worldPositionStays: false);
				entry.text = "You have no enemies, but also no allies. Wonder why...";
				enemyTeamsListed.Add(entry);
				entry.gameObject.SetActive(value: true);
			}
		}
		else if (allies.Count == 0 && myTeam.teamType == IFF.TeamType.Pirate)
		{
			Text entry = UnityEngine.Object.Instantiate(teamEntry.gameObject).GetComponent<Text>();
			entry.rectTransform.SetParent(teamEntry.transform.parent, worldPositionStays: false);
			entry.text = "Even other pirates hate you. And sometimes you even hate yourself.";
			enemyTeamsListed.Add(entry);
			entry.gameObject.SetActive(value: true);
		}
		else
		{
			foreach (IFF enemy in enemies)
			{
				Text entry = UnityEngine.Object.Instantiate(teamEntry.gameObject).GetComponent<Text>();
				entry.rectTransform.SetParent(teamEntry.transform.parent, worldPositionStays: false);
				entry.text = enemy.title;
				enemyTeamsListed.Add(entry);
				entry.gameObject.SetActive(value: true);
			}
			foreach (IFF ally in allies)
			{
				// The local team is never shown as its own ally.
				if (ally != myTeam)
				{
					Text entry = UnityEngine.Object.Instantiate(teamEntry.gameObject).GetComponent<Text>();
					entry.rectTransform.SetParent(alliesList.content.transform, worldPositionStays: false);
					entry.text = ally.title;
					alliedTeamsListed.Add(entry);
					entry.gameObject.SetActive(value: true);
				}
			}
		}
		string description = myTeam.title + "\n" + myTeam.teamType;
		// A null or empty info string shows the placeholder text instead.
		description = ((myTeam.info == null || !(myTeam.info != "")) ? (description + "\n\nNo description available for this team.") : (description + "\n\n" + myTeam.info));
		teamInfo.text = description;
		// Only the insignia whose index equals the local team number stays active.
		for (int i = 0; i < insignias.childCount; i++)
		{
			if (i != ui.reader.quickSettings.team)
			{
				insignias.GetChild(i).gameObject.SetActive(value: false);
			}
			else
			{
				insignias.GetChild(i).gameObject.SetActive(value: true);
			}
		}
	}

	/// <summary>
	/// Only the current main clears the shared list and resets main, so a stale instance being
	/// destroyed does not wipe a newer lobby's state.
	/// </summary>
	private void OnDestroy()
	{
		if (main == this)
		{
			playerListEntries.Clear();
			playerScores.Clear();
			main = null;
		}
	}

	private void Update()
	{
		if (networked)
		{
			foreach (KeyValuePair<NetBenchClient, PlayerListEntry> playerListEntry in playerListEntries)
			{
				if (playerListEntry.Value.entryType != PlayerListEntry.EntryType.Player)
				{
					continue;
				}
				// The local player's row follows quickSettings, every other row follows the
				// client's own data. The name is compared with the bare client name, so a launched
				// player's row, which ends in " Launched!", is rewritten every frame.
				if (playerListEntry.Key.id == reader.network.myClientID)
				{
					if (reader.quickSettings.playerName != playerListEntry.Value.text.text)
					{
						playerListEntry.Value.text.text = reader.quickSettings.playerName;
					}
					playerListEntry.Value.team = reader.quickSettings.team;
				}
				else
				{
					if (playerListEntry.Key.clientName != playerListEntry.Value.text.text)
					{
						if (playerListEntry.Key.shardChannel == 0)
						{
							playerListEntry.Value.text.text = playerListEntry.Key.clientName;
						}
						else
						{
							playerListEntry.Value.text.text = playerListEntry.Key.clientName + " Launched!";
						}
					}
					playerListEntry.Value.team = playerListEntry.Key.customInt4;
				}
			}
			// Sums chassis tonnage over all selected variants and rounds: 35 + 50 + 75 + 100.4 =
			// 260.4 gives "260ton".
			float totalTonnage = 0f;
			Variant[] selection = Main.variantSelection;
			foreach (Variant variant in selection)
			{
				totalTonnage += Mech.TonnageFromDFN(variant.chassis, Mech.GetMechDFN(variant.chassis));
			}
			yourMechsTitle.text = "\tY O U R   M E C H S - " + Mathf.RoundToInt(totalTonnage) + "ton";
		}
		// Re-applies the full UI size and the one-width right offset every frame, so a resized UI
		// is followed immediately.
		MainUI.SetRectSize(base.transform as RectTransform, MainUI.uiWidth, MainUI.uiHeight);
		base.transform.localPosition = new Vector3((base.transform as RectTransform).rect.width, 0f, 0f);
	}

	/// <summary>
	/// Uses the variant name, or the chassis when the name is null or empty: a 65.4 ton variant
	/// with no name shows "65ton" followed by its chassis.
	/// </summary>
	public static string FullVariantName(Variant variant)
	{
		string displayName = variant.name;
		displayName = ((!(displayName == "") && displayName != null) ? variant.name : variant.chassis.ToString());
		return Mathf.RoundToInt((float)variant.tonnage) + "ton " + displayName;
	}

	private void ScrollAfter()
	{
		mpChatContainer.verticalNormalizedPosition = 0f;
	}

	/// <summary>
	/// An op point without a team is "Node" plus its index; otherwise the team type picks the
	/// prefix and the word, so a Clan point with index 2 reads "Nav Gamma" and an Inner Sphere
	/// point with index 0 reads "Op Point Able".
	/// </summary>
	public static string OpPointGenericName(AreaAsset opPoint)
	{
		if (opPoint.iff != -1)
		{
			return OpPointGenericType(opPoint.nameIndex, IFF.teams[opPoint.iff].teamType) + " " + OpPointGenericName(opPoint.nameIndex, IFF.teams[opPoint.iff].teamType);
		}
		return "Node " + opPoint.nameIndex;
	}

	/// <summary>
	/// Indices outside 0 to 24, and team types not listed, fall back to the number itself.
	/// </summary>
	public static string OpPointGenericName(int n, IFF.TeamType tType = IFF.TeamType.InnerSphere)
	{
		switch (tType)
		{
		case IFF.TeamType.InnerSphere:
		case IFF.TeamType.Mercenary:
			return n switch
			{
				0 => "Able", 
				1 => "Baker", 
				2 => "Charlie", 
				3 => "Dog", 
				4 => "Echo", 
				5 => "Foxrot", 
				6 => "Golf", 
				7 => "Hotel", 
				8 => "India", 
				9 => "Juliet", 
				10 => "Kilo", 
				11 => "Lima", 
				12 => "Mike", 
				13 => "November", 
				14 => "Oscar", 
				15 => "Papa", 
				16 => "Quebec", 
				17 => "Romeo", 
				18 => "Sierra", 
				19 => "Tango", 
				20 => "Uniform", 
				21 => "Victor", 
				22 => "Whiskey", 
				23 => "Xray", 
				24 => "Zulu", 
				_ => n.ToString(), 
			};
		case IFF.TeamType.Clan:
			return n switch
			{
				0 => "Alpha", 
				1 => "Beta", 
				2 => "Gamma", 
				3 => "Delta", 
				4 => "Epsilon", 
				5 => "Zeta", 
				6 => "Eta", 
				7 => "Theta", 
				8 => "Iota", 
				9 => "Kappa", 
				10 => "Lambda", 
				11 => "Mu", 
				12 => "Nu", 
				13 => "Xi", 
				14 => "Omicron", 
				15 => "Pi", 
				16 => "Rho", 
				17 => "Tau", 
				18 => "Sigma", 
				19 => "Varsigma", 
				20 => "Ypsilon", 
				21 => "Ji", 
				22 => "Psi", 
				23 => "Phi", 
				24 => "Omega", 
				_ => n.ToString(), 
			};
		case IFF.TeamType.Pirate:
			return n switch
			{
				0 => "Arr", 
				1 => "Beer", 
				2 => "Golly", 
				3 => "Dupe", 
				4 => "Easy", 
				5 => "Fox", 
				6 => "George", 
				7 => "Howdy", 
				8 => "Item", 
				9 => "Jiggy", 
				10 => "King", 
				11 => "Love", 
				12 => "Mikey", 
				13 => "Nancy", 
				14 => "Oboe", 
				15 => "Peter", 
				16 => "Queen", 
				17 => "Roger", 
				18 => "Sugar", 
				19 => "Tare", 
				20 => "Uncle", 
				21 => "Victoria", 
				22 => "Billy", 
				23 => "Yoke", 
				24 => "Zebra", 
				_ => n.ToString(), 
			};
		default:
			return n.ToString();
		}
	}

	public static string OpPointGenericType(int n, IFF.TeamType tType = IFF.TeamType.InnerSphere)
	{
		// Inner Sphere, Mercenary and Pirate share "Op Point", Clan uses "Nav", and any other type
		// "Node".
		return tType switch
		{
			IFF.TeamType.InnerSphere => "Op Point", 
			IFF.TeamType.Mercenary => "Op Point", 
			IFF.TeamType.Pirate => "Op Point", 
			IFF.TeamType.Clan => "Nav", 
			_ => "Node", 
		};
	}

	internal CustomAreaData area
	{
		get
		{
			return _area;
		}
		set
		{
			// Assigning the current area again does nothing, so the map is not rebuilt and the
			// room is not rejoined.
			if (value == _area)
			{
				return;
			}
			// skipSpawnPoints is never set to true, so the spawn point markers are always drawn.
			bool skipSpawnPoints = false;
			if (value != null)
			{
				// Puts the launch button at half the map area's width and minus half its height.
				Transform launchTransform = launchButton.transform;
				Rect rect = (mpMapArea.transform as RectTransform).rect;
				float halfWidth = rect.width / 2f;
				rect = (mpMapArea.transform as RectTransform).rect;
				launchTransform.localPosition = new Vector3(halfWidth, (0f - rect.height) / 2f, 0f);
				if (map != null)
				{
					UnityEngine.Object.Destroy(map.gameObject);
				}
				// Pan and zoom are reset before the new map is built at a quarter scale.
				mpMapArea.content.localPosition = Vector3.zero;
				mpMapArea.content.localScale = Vector3.one;
				map = MainUI.CreateImageRect(mpMapArea.content);
				map.rectTransform.localScale = Vector3.one * 0.25f;
				SatMap.LoadSatmaps();
				// The satellite image is copied in only when one exists for the area's base world;
				// otherwise the map shows just the markers.
				if (SatMap.satmapParents.TryGetValue(value.basedOnWorldID, out var satmapParent))
				{
					GameObject satmap = UnityEngine.Object.Instantiate(satmapParent.gameObject);
					satmap.transform.SetParent(map.transform, worldPositionStays: false);
					satmap.transform.localScale = Vector3.one;
					satmap.transform.localPosition = Vector3.zero;
					satmap.SetActive(value: true);
				}
				Vector3 spawnSum = Vector3.zero;
				int spawnCount = 0;
				// The old selection is cleared and the launch listeners replaced, so only the
				// handler for this area, which captures value, runs on click.
				selectedOpPoint = null;
				launchButton.onClick.RemoveAllListeners();
				launchButton.onClick.AddListener(delegate
				{
					// Counts the op points on this area's shard channel. With none and no
					// selection the player joins and launches directly; otherwise a selected drop
					// point is required, and launching happens only in the lobby stage.
					int spawnAssets = 0;
					foreach (AreaAsset asset in reader.netBenchWrapper.customAreaAssets.Values)
					{
						if (asset.type == AreaAsset.AssetType.OpPoint && asset.pdu.shardChannel == value.ID)
						{
							spawnAssets++;
						}
					}
					if (selectedOpPoint == null && spawnAssets == 0)
					{
						if (ui.stage == MainUI.Stage.MultiplayerLobby)
						{
							ui.reader.netBenchWrapper.JoinRoom(value.ID);
							ui.LaunchMP(value);
						}
					}
					else if (ui.stage == MainUI.Stage.MultiplayerLobby)
					{
						if (selectedOpPoint != null)
						{
							ui.reader.netBenchWrapper.JoinRoom(value.ID);
							ui.reader.netBenchWrapper.selectedStartOpPoint = selectedOpPoint;
							ui.LaunchMP(value);
						}
						else
						{
							MessageBox.QuickMessageBox("Select a drop point before launching");
						}
					}
				});
				if (!skipSpawnPoints && value.spawnPoints != null)
				{
					foreach (SerVector3 spawnPoint in value.spawnPoints)
					{
						Image image = MainUI.CreateImageRect(map.rectTransform);
						// World x and z become map x and y; world height goes into the UI z.
						image.rectTransform.localPosition = new Vector3(spawnPoint.x, spawnPoint.z, spawnPoint.y);
						image.sprite = ui.cachedSprites.GetByName("hud_waypoint_center");
						MainUI.SetRectSizeToSprite(image);
						RectTransform waypointRect = image.rectTransform;
						// The 4x scale cancels the map's 0.25 scale, so markers show at their
						// sprite size: 0.25 × 4 = 1.
						waypointRect.localScale *= 4f;
						spawnSum += image.rectTransform.localPosition;
						spawnCount++;
					}
					if (spawnCount > 0)
					{
						// Centres the map on the mean spawn point: spawns at (100, 0) and (300,
						// 200) give a mean of (200, 100), a position of (-50, -25) after the 0.25
						// scale, then shifted by half the map area's width and minus half its
						// height.
						map.rectTransform.localPosition = (Vector3.zero - spawnSum / spawnCount) * map.rectTransform.localScale.x;
						RectTransform mapRect = map.rectTransform;
						Vector3 mapPosition = mapRect.localPosition;
						rect = (mpMapArea.transform as RectTransform).rect;
						float halfMapWidth = rect.size.x / 2f;
						rect = (mpMapArea.transform as RectTransform).rect;
						mapRect.localPosition = mapPosition + new Vector3(halfMapWidth, (0f - rect.size.y) / 2f);
					}
				}
				// Mech spawners on this area's channel are drawn with the enemy sprite when their
				// team is hostile to the local team, and the ally sprite otherwise.
				foreach (CustomAreaMechSpawner spawner in reader.netBenchWrapper.customAMekSpawn.Values)
				{
					if (spawner.pdu.shardChannel == value.ID)
					{
						IFF spawnerTeam = IFF.teams[spawner.iff];
						Image spawnerIcon = MainUI.CreateImageRect(map.rectTransform);
						spawnerIcon.rectTransform.localPosition = spawner.spawnLocationUI;
						if (IFF.teams[ui.reader.quickSettings.team].IsEnemy(spawnerTeam))
						{
							spawnerIcon.sprite = ui.cachedSprites.GetByName("hud_mech_enemy_sm");
						}
						else
						{
							spawnerIcon.sprite = ui.cachedSprites.GetByName("hud_mech_ally_sm");
						}
						MainUI.SetRectSizeToSprite(spawnerIcon);
						RectTransform iconRect = spawnerIcon.rectTransform;
						iconRect.localScale *= 4f;
					}
				}
			}
			_area = value;
			// With no area there is no room to join and nothing to list.
			if (value == null)
			{
				return;
			}
			// The room is joined as soon as a non-null area is chosen, and again by the launch
			// handler.
			reader.netBenchWrapper.JoinRoom(_area.ID);
			listedNavsList.Refresh();
			string details = "Area details:\n";
			details += "\nPlanet: Tranquil I\nDamocles sector " + MainUI.AreaIDtoCodename(area.basedOnWorldID);
			details = details + "\n" + area.temperature + "º Celcius";
			details = details + "\n" + area.fogEnd + "m max visibility";
			// Both limits above zero give a range such as "20t to 100t tonnage"; a low limit of -1
			// with a maximum above zero gives the maximum only; other combinations add no tonnage
			// line.
			if (area.lowTonnageLimit != -1f || area.tonnageLimit != -1f)
			{
				if (area.lowTonnageLimit > 0f && area.tonnageLimit > 0f)
				{
					details = details + "\n" + area.lowTonnageLimit + "t to " + area.tonnageLimit + "t tonnage";
				}
				else if (area.lowTonnageLimit == -1f && area.tonnageLimit > 0f)
				{
					details = details + "\n" + area.tonnageLimit + "t max tonnage";
				}
			}
			if (area.scoreLimit > 0)
			{
				details = details + "\nScore limit: " + area.scoreLimit;
			}
			string radarFeed = area.radarFeed.ToString();
			details = details + "\nRadar feed: " + radarFeed;
			// Any op point on the area's channel means the area needs teams; none means free for
			// all.
			int teamSpawnCount = 0;
			foreach (AreaAsset areaAsset in reader.netBenchWrapper.customAreaAssets.Values)
			{
				if (areaAsset.type == AreaAsset.AssetType.OpPoint && areaAsset.pdu.shardChannel == value.ID)
				{
					teamSpawnCount++;
				}
			}
			details = ((teamSpawnCount <= 0) ? (details + "\nFree for all") : (details + "\nTeams required"));
			mapDetails.text = details;
		}
	}

	/// <summary>
	/// Requests in quick succession collapse into one rebuild, because each request stops the
	/// pending coroutine and restarts the wait.
	/// </summary>
	internal void PlayerListMP_Refill()
	{
		if (!Main.minimal && MainUI.mainUI.stage == MainUI.Stage.MultiplayerLobby)
		{
			if (refillPlayerList_rutine != null)
			{
				StopCoroutine(refillPlayerList_rutine);
				refillPlayerList_rutine = null;
			}
			refillPlayerList_rutine = StartCoroutine(RefillPlayerList());
		}
	}

	private IEnumerator RefillPlayerList()
	{
		if (!Main.minimal)
		{
			yield return new WaitForEndOfFrame();
			yield return new WaitForSeconds(0.25f);
			PlayerListMP_RefillAfter();
			refillPlayerList_rutine = null;
		}
	}

	/// <summary>
	/// Destroys every tab, rebuilds one player entry per connected client, groups them by
	/// customInt3, and adds a heading per group with that group's tabs moved after it.
	/// </summary>
	internal void PlayerListMP_RefillAfter()
	{
		if (Main.minimal || !reader.networked || !reader.network.fullAuthLocal)
		{
			return;
		}
		foreach (KeyValuePair<NetBenchClient, PlayerListEntry> playerListEntry in playerListEntries)
		{
			UnityEngine.Object.Destroy(playerListEntry.Value.tab);
		}
		playerListEntries.Clear();
		foreach (NetBenchClient client in reader.network.clients.Values)
		{
			PlayerListMP_AddEntry(client);
		}
		Dictionary<int, List<PlayerListEntry>> areaGroups = new Dictionary<int, List<PlayerListEntry>>();
		foreach (KeyValuePair<NetBenchClient, PlayerListEntry> pair in playerListEntries)
		{
			if (!areaGroups.TryGetValue(pair.Key.customInt3, out var entries))
			{
				entries = (areaGroups[pair.Key.customInt3] = new List<PlayerListEntry>());
			}
			entries.Add(pair.Value);
		}
		foreach (KeyValuePair<int, List<PlayerListEntry>> group in areaGroups)
		{
			// The heading is added at the end of the list and its players are then moved after it,
			// so each heading sits directly above its own players.
			GameObject areaLabel = UnityEngine.Object.Instantiate(mpPlayerListArea.gameObject);
			areaLabel.transform.SetParent(mpPlayerListName.transform.parent, worldPositionStays: false);
			areaLabel.SetActive(value: true);
			PlayerListEntry areaEntry = new PlayerListEntry();
			areaEntry.tab = areaLabel;
			areaEntry.text = areaLabel.GetComponent<Text>();
			areaEntry.text.text = "Area " + group.Key;
			// If looking up the area throws, the heading reads "Dropship" and gets no button; an
			// error is logged only for keys other than 0. Clicking a named heading selects that
			// area.
			try
			{
				areaEntry.text.text = reader.netBenchWrapper.customAreas[group.Key].name;
				UnityEngine.UI.Button button = areaEntry.text.gameObject.AddComponent<UnityEngine.UI.Button>();
				areaEntry.text.raycastTarget = true;
				int thisArea = group.Key;
				button.onClick.AddListener(delegate
				{
					area = reader.netBenchWrapper.customAreas[thisArea];
				});
			}
			catch
			{
				if (group.Key != 0)
				{
					Debug.LogError("Area " + group.Key + " has no data?");
				}
				areaEntry.text.text = "Dropship";
			}
			areaEntry.entryType = PlayerListEntry.EntryType.AreaLabel;
			playerListEntries.Add(new NetBenchClient(), areaEntry);
			foreach (PlayerListEntry entry in group.Value)
			{
				entry.tab.transform.SetAsLastSibling();
			}
		}
	}

	internal void PlayerListMP_AddEntry(NetBenchClient client)
	{
		// Requests for a null client or one already listed are ignored.
		if (!Main.minimal && reader.networked && reader.network.fullAuthLocal && client != null && !playerListEntries.ContainsKey(client))
		{
			GameObject nameTab = UnityEngine.Object.Instantiate(mpPlayerListName);
			nameTab.transform.SetParent(mpPlayerListName.transform.parent, worldPositionStays: false);
			nameTab.SetActive(value: true);
			PlayerListEntry playerListEntry = new PlayerListEntry();
			playerListEntry.tab = nameTab;
			// The text and icon are assigned before the team because the team setter writes the
			// icon; the entry type defaults to Player, so the setter runs.
			playerListEntry.text = nameTab.transform.GetChild(1).GetComponent<Text>();
			playerListEntry.teamIcon = nameTab.transform.GetChild(0).GetComponent<Image>();
			playerListEntry.team = client.customInt4;
			playerListEntries.Add(client, playerListEntry);
		}
	}

	internal void PlayerListMP_RemEntry(NetBenchClient client)
	{
		if (!Main.minimal && reader.networked && reader.network.fullAuthLocal && client != null && playerListEntries.ContainsKey(client))
		{
			UnityEngine.Object.Destroy(playerListEntries[client].tab);
			playerListEntries.Remove(client);
		}
	}

	/// <summary>
	/// If no entry has this id, null is passed on and the overload ignores it.
	/// </summary>
	internal void PlayerListMP_RemEntry(int clientID)
	{
		if (Main.minimal || !reader.networked || !reader.network.fullAuthLocal)
		{
			return;
		}
		NetBenchClient netBenchClient = null;
		foreach (KeyValuePair<NetBenchClient, PlayerListEntry> playerListEntry in playerListEntries)
		{
			if (playerListEntry.Key.id == clientID)
			{
				netBenchClient = playerListEntry.Key;
				break;
			}
		}
		PlayerListMP_RemEntry(netBenchClient);
	}

	/// <summary>
	/// Rebuilds one score row per client by copying the scoreboard's first child, filling name,
	/// customInt1 and customInt2, and collects the rows in ascending shard channel order.
	/// </summary>
	internal void UpdateScores()
	{
		if (Main.minimal || !reader.networked)
		{
			return;
		}
		foreach (RectTransform playerScore in playerScores)
		{
			UnityEngine.Object.Destroy(playerScore.gameObject);
		}
		playerScores.Clear();
		SortedList<int, List<RectTransform>> sortedList = new SortedList<int, List<RectTransform>>();
		foreach (KeyValuePair<int, NetBenchClient> client in reader.network.clients)
		{
			NetBenchClient netClient = client.Value;
			GameObject scoreRow = UnityEngine.Object.Instantiate(scoreBoard.rectTransform.GetChild(0).gameObject);
			scoreRow.transform.SetParent(scoreBoard.transform, worldPositionStays: false);
			if (client.Key == reader.network.myClientID)
			{
				// The local player's row shows the name from quickSettings rather than the client
				// record.
				scoreRow.transform.GetChild(0).GetComponent<Text>().text = reader.quickSettings.playerName;
			}
			else
			{
				scoreRow.transform.GetChild(0).GetComponent<Text>().text = netClient.clientName;
			}
			scoreRow.transform.GetChild(1).GetComponent<Text>().text = netClient.customInt1.ToString();
			scoreRow.transform.GetChild(2).GetComponent<Text>().text = netClient.customInt2.ToString();
			if (!sortedList.TryGetValue(netClient.shardChannel, out var rows))
			{
				rows = new List<RectTransform>();
				sortedList.Add(netClient.shardChannel, rows);
			}
			rows.Add(scoreRow.transform as RectTransform);
		}
		foreach (KeyValuePair<int, List<RectTransform>> group in sortedList)
		{
			foreach (RectTransform row in group.Value)
			{
				playerScores.Add(row);
			}
		}
	}

	/// <summary>
	/// Each static refresh does nothing unless a lobby exists and the screen is in the lobby stage.
	/// </summary>
	internal static void RefreshPlayerList()
	{
		if (!Main.minimal)
		{
			if (!(main == null) && main.ui.stage == MainUI.Stage.MultiplayerLobby)
			{
				main.PlayerListMP_Refill();
			}
		}
	}

	internal static void RefreshAreaList()
	{
		if (!Main.minimal)
		{
			if (!(main == null) && main.ui.stage == MainUI.Stage.MultiplayerLobby)
			{
				main.ui.AreaListMP_Refresh();
			}
		}
	}

	internal static void UpdateYear()
	{
		if (!Main.minimal)
		{
			if (!(main == null) && main.ui.stage == MainUI.Stage.MultiplayerLobby)
			{
				main.year.text = main.reader.netBenchWrapper.year.ToString();
			}
		}
	}

	/// <summary>
	/// Only one restore run at a time.
	/// </summary>
	public void StructureDataClear()
	{
		if (clearingStructures == null)
		{
			clearingStructures = StartCoroutine(ClearingStructures());
		}
	}

	/// <summary>
	/// Restores buildings only when every client is on shard channel 0; a single client elsewhere
	/// blocks it.
	/// </summary>
	public void StructureDataClear_Call()
	{
		if (networked)
		{
			bool someonePlaying = false;
			foreach (NetBenchClient client in reader.network.clients.Values)
			{
				if (client.shardChannel != 0)
				{
					someonePlaying = true;
				}
			}
			if (!someonePlaying)
			{
				reader.netBenchWrapper.RestoreAllStructures();
				MessageBox.QuickMessageBox("Buildings have been restored");
			}
			else
			{
				MessageBox.QuickMessageBox("Can't restore buildings while someone is still playing.");
			}
		}
	}

	/// <summary>
	/// Requests all PDUs first and waits five seconds before checking clients and restoring.
	/// </summary>
	private IEnumerator ClearingStructures()
	{
		yield return new WaitForEndOfFrame();
		if (networked)
		{
			reader.netBenchWrapper.AllPDUs();
		}
		yield return new WaitForSeconds(5f);
		if (networked)
		{
			StructureDataClear_Call();
		}
		clearingStructures = null;
	}

	/// <summary>
	/// The 20 second cooldown starts when the slider is opened, not when a year is submitted.
	/// </summary>
	private IEnumerator YearSet_CoolDown()
	{
		yield return new WaitForSeconds(20f);
		waitingForYearChange = null;
	}

	public void ShowDateSlider()
	{
		if (waitingForYearChange == null)
		{
			waitingForYearChange = StartCoroutine(YearSet_CoolDown());
			dateSliderScreen.gameObject.SetActive(value: true);
			dateSlider.SetValueWithoutNotify(Main.year);
			dateHandleText.text = Main.year.ToString();
		}
		else
		{
			MessageBox.QuickMessageBox("You've already set a year and will have to\nwait a while before changing it again.");
		}
	}

	public void SubmitDate()
	{
		// The slider value is truncated to an integer year before it is sent as a server variable.
		reader.netBenchWrapper.SetServerVariable("year", (int)dateSlider.value);
		dateSliderScreen.gameObject.SetActive(value: false);
	}

	public void CancelSubmitDate()
	{
		dateSliderScreen.gameObject.SetActive(value: false);
	}
}
