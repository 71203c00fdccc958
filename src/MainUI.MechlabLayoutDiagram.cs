/*
 * Builds and drives the installed-items diagram for one variant. The constructor creates a hidden
 * container holding column labels and a vertical scroll list. It places one MLDiagramPart header
 * per body part, either in five columns or stacked in one column depending on diagramMode. It then
 * calls ArrangeCriticals per part to create a CriticalLabItem row for each matching critical. Each
 * frame, Update shows the container unless the page is Overview and refreshes every header and
 * row. Destroy removes the UI and sets a flag that turns Update into a no-op. MLDiagramPart shows
 * "used/total" slots for its part and highlights itself when it is the selected mechPart.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class MainUI
   {
   public class MechlabLayoutDiagram
      {
      public enum DiagramMode { Classic, HD };
      /// <summary>
      /// Also read by each MLDiagramPart to pick its background colour.
      /// </summary>
      public DiagramMode diagramMode = DiagramMode.Classic;

      public MLDiagramPart head, torsoC, torsoL, torsoR, armL, armR, legL, legR, Unassigned;
      public Image main, mainContent, mainContainer;
      public ScrollRect vanilla;

      public Variant variant;
      private RectTransform col_left, col_torLeft, col_center, col_torRight, col_right;
      private HorizontalLayoutGroup hlg;

      /// <summary>
      /// Read by CriticalLabItem.parentAllowsFatCriticals; turning it off disables multi-slot
      /// display for every row with a panel.
      /// </summary>
      public bool fatCriticalDisplay = true;
      /// <summary>
      /// Set by Destroy so Update stops touching the destroyed GameObjects.
      /// </summary>
      private bool _destroyed = false;

      public MechlabLayoutDiagram(Variant m)
         {
         variant = m;

         main = CreateImageRect(topParent);
         main.gameObject.name = "InstalledItems";
         // Used both to size main and to offset its position at the end of the constructor.
         float innerWidth = 905;
         SetRectSize(main.rectTransform, innerWidth, MechLab.panelAverageTallest);
         main.color = Color.clear;
         main.raycastTarget = false;

         // Reads mainUI.mechLab.left without a null check, so a mech lab must exist when a diagram
         // is constructed.
         mainContainer = CreateImageRect(mainUI.mechLab.left.transform);
         // Width is 90% of a third of the UI width and height is 70% of the UI height; with
         // uiWidth 1920 the width is 576.
         SetRectSize(mainContainer.rectTransform, (uiWidth / 3f) * 0.9f, uiHeight * 0.7f);
         mainContainer.rectTransform.pivot = new Vector2(0f, 0.5f);
         mainContainer.rectTransform.localPosition = Vector3.zero;
         mainContainer.color = Color.clear;
         // Child heights are not forced, so the column labels keep their own height and the scroll
         // view takes the rest through flexibleHeight 1.
         mainContainer.gameObject.AddComponent<VerticalLayoutGroup>().childForceExpandHeight = false;

         MechLab.ColumnLabels(mainContainer, "wepstring_grey");


         vanilla = mainUI.NewScrollRect();
         vanilla.transform.SetParent(mainContainer.rectTransform, false);
         vanilla.gameObject.name = "InstalledItems (Vanilla style)";
         vanilla.gameObject.AddComponent<LayoutElement>().flexibleHeight = 1;
         (vanilla.transform as RectTransform).pivot = new Vector2(0f, 0.5f);
         SetRectSize(vanilla.transform as RectTransform, (uiWidth / 3f) * 0.9f, uiHeight * 0.7f);

         var im = vanilla.gameObject.GetComponent<Image>();
         im.color = Color.clear;
         vanilla.verticalScrollbar.image.sprite = mainUI.mLabContainer3;
         var im2 = vanilla.verticalScrollbar.gameObject.GetComponent<Image>();
         im2.color = Color.clear;

         // The content gets a VerticalLayoutGroup plus a ContentSizeFitter at preferred height, so
         // content grows with its rows and the scroll view can scroll.
         mainContent = CreateImageRect(vanilla.content);
         vanilla.content.gameObject.AddComponent<VerticalLayoutGroup>();
         var csf = vanilla.content.gameObject.AddComponent<ContentSizeFitter>();
         csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
         csf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

         mainContent.color = Color.clear;
         mainContent.raycastTarget = false;
         mainContent.gameObject.AddComponent<VerticalLayoutGroup>();

         vanilla.transform.localPosition = new Vector3(-uiWidth / 2f, 0f, 0f);


         hlg = main.gameObject.AddComponent<HorizontalLayoutGroup>();
         hlg.spacing = -20f;

         // With the defaults, each slot takes 16 + 2*2 = 20. Twelve-slot parts get 240 and
         // six-slot parts get 120 as their height argument.
         float itemTotalSpace = itemSize + itemSpacing * 2f;

         if (diagramMode == DiagramMode.HD)
            {
            col_left = ColCreate(mainContent.rectTransform);
            col_torLeft = ColCreate(mainContent.rectTransform);
            col_center = ColCreate(mainContent.rectTransform);
            col_torRight = ColCreate(mainContent.rectTransform);
            col_right = ColCreate(mainContent.rectTransform);

            armL = new MLDiagramPart(this, col_left, itemTotalSpace * 12f, "Left arm", Critical.MechPart.ArmL);
            torsoL = new MLDiagramPart(this, col_torLeft, itemTotalSpace * 12f, "Left torso", Critical.MechPart.TorsoL);
            legL = new MLDiagramPart(this, col_torLeft, itemTotalSpace * 6f, "Left leg", Critical.MechPart.LegL);

            head = new MLDiagramPart(this, col_center, itemTotalSpace * 6f, "Head", Critical.MechPart.Head);
            torsoC = new MLDiagramPart(this, col_center, itemTotalSpace * 12f, "Center torso", Critical.MechPart.TorsoC);

            torsoR = new MLDiagramPart(this, col_torRight, itemTotalSpace * 12f, "Right torso", Critical.MechPart.TorsoR);
            legR = new MLDiagramPart(this, col_torRight, itemTotalSpace * 6f, "Right leg", Critical.MechPart.LegR);

            armR = new MLDiagramPart(this, col_right, itemTotalSpace * 12f, "Right arm", Critical.MechPart.ArmR);
            }
         else
            {
            // All eight headers are stacked in one column in the order listed here.
            col_center = ColCreate(mainContent.rectTransform);

            head = new MLDiagramPart(this, col_center, itemTotalSpace * 6f, "Head", Critical.MechPart.Head);
            torsoC = new MLDiagramPart(this, col_center, itemTotalSpace * 12f, "Center torso", Critical.MechPart.TorsoC);
            torsoL = new MLDiagramPart(this, col_center, itemTotalSpace * 12f, "Left torso", Critical.MechPart.TorsoL);
            torsoR = new MLDiagramPart(this, col_center, itemTotalSpace * 12f, "Right torso", Critical.MechPart.TorsoR);
            armL = new MLDiagramPart(this, col_center, itemTotalSpace * 12f, "Left arm", Critical.MechPart.ArmL);
            armR = new MLDiagramPart(this, col_center, itemTotalSpace * 12f, "Right arm", Critical.MechPart.ArmR);
            legL = new MLDiagramPart(this, col_center, itemTotalSpace * 6f, "Left leg", Critical.MechPart.LegL);
            legR = new MLDiagramPart(this, col_center, itemTotalSpace * 6f, "Right leg", Critical.MechPart.LegR);
            }

         // This must run after every part exists, because ToDiagramColumn returns these fields.
         // The call order sets the order in which rows are appended to items.
         ArrangeCriticals(Critical.MechPart.ArmL);
         ArrangeCriticals(Critical.MechPart.TorsoL);
         ArrangeCriticals(Critical.MechPart.LegL);
         ArrangeCriticals(Critical.MechPart.Head);
         ArrangeCriticals(Critical.MechPart.TorsoC);
         ArrangeCriticals(Critical.MechPart.TorsoR);
         ArrangeCriticals(Critical.MechPart.LegR);
         ArrangeCriticals(Critical.MechPart.ArmR);

         // Net shift is (innerWidth - uiWidth) / 2 in local space; with uiWidth 1920 that is
         // -507.5.
         main.rectTransform.localPosition = Vector3.zero;
         main.rectTransform.Translate(-uiWidth / 2f, 0f, 0f, Space.Self);
         main.rectTransform.Translate(innerWidth / 2f, 0f, 0f, Space.Self);
         // Starts hidden; Update reveals it on any page other than Overview.
         mainContainer.gameObject.SetActive(false);
         }

      private Critical.MechPart _mechPart = Critical.MechPart.Head;
      public float itemSize = 16f;
      public float itemSpacing = 2f;

      /// <summary>
      /// The currently selected body part. Header clicks set it, and a part whose value matches
      /// draws highlighted.
      /// </summary>
      public Critical.MechPart mechPart
         {
         get => _mechPart;
         set
            {
            _mechPart = value;
            }
         }
      /// <summary>
      /// Falls back to the MainUI transform when no mech lab is open.
      /// </summary>
      private Transform topParent => mainUI.mechLab != null ? mainUI.mechLab.main.transform : mainUI.transform;

      /// <summary>
      /// Clears the mech lab's diagram reference only if it still points here, and also destroys
      /// the armour UI's object.
      /// </summary>
      public void Destroy()
         {
         if (mainUI.mechLab != null)
            {
            if (mainUI.mechLab.diagram == this) mainUI.mechLab.diagram = null;
            if (mainUI.mechLab.armorUI != null) UnityEngine.Object.Destroy(mainUI.mechLab.armorUI.main.gameObject);
            }
         UnityEngine.Object.Destroy(main.gameObject);
         UnityEngine.Object.Destroy(mainContainer.gameObject);
         _destroyed = true;
         }
      
      /// <summary>
      /// When mechLab is null, dA stays true and the diagram is shown.
      /// </summary>
      public void Update()
         {
         bool dA = true;
         if (mainUI.mechLab != null)
            {
            if (mainUI.mechLab.page == MechLab.Page.Overview) dA = false;
            }
         if (dA && !_destroyed)
            {
            mainContainer.gameObject.SetActive(true);
            armL.Update();
            armR.Update();
            torsoC.Update();
            torsoL.Update();
            torsoR.Update();
            head.Update();
            legL.Update();
            legR.Update();
            foreach (var item in items) { item.Update(); }
            }
         else if (!_destroyed)
            {
            mainContainer.gameObject.SetActive(false);
            }
         }
      
      internal int totalArmorPoints { get => variant.totalArmorPoints; }

      private LinkedList<CriticalLabItem> _items;
      /// <summary>
      /// Created on first access, so it is never null.
      /// </summary>
      public LinkedList<CriticalLabItem> items { get { if (_items == null) { _items = new LinkedList<CriticalLabItem>(); } return _items; } }
      internal bool hsinkHint = false;

      /// <summary>
      /// With specific null, every critical of the variant is considered; otherwise only that one
      /// is. Items whose blueprint date is after Main.year are skipped, even when specific.
      /// </summary>
      public void ArrangeCriticals(Critical.MechPart part, Critical specific = null)
         {
         foreach (var crit in variant.criticals)
            {
            bool go = false;
            if (specific == null) go = true;
            else if (crit == specific) { go = true; }
            if (Main.year < crit.blueprint.date) go = false;
            if (go)
               {
               Critical.MechPart critL = crit.mechPart;
               // Unplaced items are logged but not skipped; the bitwise test below decides whether
               // they get a row.
               if (critL == Critical.MechPart.Unassigned || critL == Critical.MechPart.AutoFixed)
                  { Debug.LogError("A mechlab item panel is trying to be created without first assigning its location!"); }

               // The test is bitwise, so a critical whose mechPart shares any bit with part gets a
               // row in this part.
               if ((crit.mechPart & part) != 0)
                  {
                  // Height spans all needed slots plus the gaps between them; 3 slots give 16 +
                  // 16*2 + 2*2 = 52.
                  float height = itemSize;
                  int criticals = crit.blueprint.CriticalsNeeded(part, crit.ownerVariant);
                  if (criticals > 1)
                     {
                     height += ((itemSize) * (criticals - 1f)) + (itemSpacing * (criticals - 1f));
                     }
                  // The final flag is true only for items needing more than one slot.
                  var w = new CriticalLabItem(crit, ToDiagramColumn(part), new CriticalLabItem.ItemTabSizes(itemSize, height, itemSpacing), CriticalLabItem.Storage.Installed, criticals > 1);
                  items.AddLast(w);
                  }
               }
            }
         }

      /// <summary>
      /// Any value not matched by a case, such as Unassigned or a combined value, maps to the
      /// centre torso.
      /// </summary>
      private MLDiagramPart ToDiagramColumn(Critical.MechPart part)
         {
         MLDiagramPart r = torsoC;
         switch (part)
            {
            case Critical.MechPart.Head:
               r = head;
               break;
            case Critical.MechPart.TorsoC:
               r = torsoC;
               break;
            case Critical.MechPart.ArmL:
               r = armL;
               break;
            case Critical.MechPart.TorsoL:
               r = torsoL;
               break;
            case Critical.MechPart.LegL:
               r = legL;
               break;
            case Critical.MechPart.TorsoR:
               r = torsoR;
               break;
            case Critical.MechPart.LegR:
               r = legR;
               break;
            case Critical.MechPart.ArmR:
               r = armR;
               break;
            }
         return r;
         }

      /// <summary>
      /// Transparent, ignores raycasts, and stacks children vertically without stretching their
      /// heights.
      /// </summary>
      private static RectTransform ColCreate(RectTransform parent)
         {
         var r = CreateImageRect(parent);
         r.gameObject.name = "Column";
         r.color = Color.clear;
         r.raycastTarget = false;
         var v1 = r.gameObject.AddComponent<VerticalLayoutGroup>();
         v1.childForceExpandHeight = false;

         return r.rectTransform;
         }
      /// <summary>
      /// Like ColCreate, but the layout does not control child heights and a LayoutElement fixes a
      /// minimum height.
      /// </summary>
      private static RectTransform ColCreateEmpty(RectTransform parent, float height)
         {
         var r = CreateImageRect(parent);
         r.color = Color.clear;
         r.raycastTarget = false;
         var kl = r.gameObject.AddComponent<VerticalLayoutGroup>();
         kl.childForceExpandHeight = false;
         kl.childControlHeight = false;
         r.gameObject.AddComponent<LayoutElement>().minHeight = height;
         return r.rectTransform;
         }
      }

   /// <summary>
   /// Header block for one body part: a clickable title bar with the part name and a slot count.
   /// </summary>
   public class MLDiagramPart
      {
      public MechlabLayoutDiagram owner;
      public Image main, underTitle;
      public Text pTitle, pCrits;
      public Critical.MechPart part;
      private Color mechPartLabel_defaultColor;

      public MLDiagramPart(MechlabLayoutDiagram ownr, RectTransform colParent, float height, string title, Critical.MechPart prt)
         {
         owner = ownr;
         part = prt;
         main = CreateImageRect(colParent);
         main.sprite = mainUI.mLabContainer2;
         main.type = Image.Type.Sliced;
         // Gray background in HD mode; transparent in Classic.
         if (owner.diagramMode == MechlabLayoutDiagram.DiagramMode.HD)
            {
            main.color = Color.gray;
            }
         else
            {
            main.color = Color.clear;
            }
         var v1 = main.gameObject.AddComponent<VerticalLayoutGroup>();
         v1.childForceExpandHeight = false;
         // Child heights are left to the children, so rows keep the heights given to them.
         v1.childControlHeight = false;
         v1.padding.left = 24;
         v1.padding.right = 24;
         v1.spacing = 2f;
         main.gameObject.AddComponent<LayoutElement>();

         underTitle = CreateImageRect(main.rectTransform);
         underTitle.sprite = mainUI.mLabContainer1;
         underTitle.type = Image.Type.Simple;
         underTitle.color = new Color(1f, 1f, 1f, 0.25f);
         
         underTitle.gameObject.AddComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleLeft;

         MainUI.SetRectSize(underTitle.rectTransform, 24f, 32f);

         pTitle = CreateTextRect(ZFont.GetByName(mainUI.fonts, "lab_large_green"), underTitle.rectTransform);

         pTitle.text = title;
         pTitle.alignment = TextAnchor.MiddleLeft;
         // Stored so Update can restore the title colour after the part is deselected.
         mechPartLabel_defaultColor = pTitle.color;
         pTitle.raycastTarget = false;

         pCrits = CreateTextRect(ZFont.GetByName(mainUI.fonts, "lab_large_green"), underTitle.rectTransform);

         pCrits.text = "0/0";
         pCrits.alignment = TextAnchor.MiddleRight;
         pCrits.raycastTarget = false;
         var bttn = underTitle.gameObject.AddComponent<Button>();
         // Clicking the title selects this part on the owning diagram and plays a sound.
         bttn.onClick.AddListener(delegate ()
         {
         owner.mechPart = part;
         mainUI.mechLab.Sound_Move();
         });
         var hoverCommand = underTitle.gameObject.AddComponent<UIHoverTool>();
         hoverCommand.HoverCommands += delegate ()
            {
            mainUI.mechLab.Sound_RolloverTick();
            };
         }

      public void Update()
         {
         if (mainUI.mechLab != null)
            {
            // On the Groups page the count is blanked.
            if (mainUI.mechLab.page == MechLab.Page.Groups)
               {
               pCrits.text = null;
               }
            else
               {
               // Shows used over total, where used = default space minus available. With 12
               // default and 5 available, the text is "7/12".
               float totalCrits = Critical.DefaultCriticalSpace(part, owner.variant);
               pCrits.text = (totalCrits - Critical.AvailableCriticalSpaceOnPart(owner.variant, part)).ToString() + "/" + totalCrits.ToString();
               }
            }
         
         // Only the selected part gets a yellow title and a half-opaque bar; all others reset to
         // the stored colour with a clear bar.
         if (owner.mechPart == part)
            {
            pTitle.color = Color.yellow;
            underTitle.color = new Color(1f, 1f, 1f, 0.5f);
            }
         else
            {
            pTitle.color = mechPartLabel_defaultColor;
            underTitle.color = Color.clear;
            }
         }
      }
   }
