/*
 * Fields and lookup properties of one row in the critical-slot list. The row wraps `component`,
 * which holds either an installed Critical or a bare CriticalBlueprint. The weight, blueprint,
 * critical, crits, factoryCrits and componentName properties branch on that type and fall back to
 * 0, null or "????" for anything else. The owning panel is found lazily from parentContainer.
 * Whether a panel exists decides if installed slot counts are reported and whether fat criticals
 * are allowed.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class MainUI
   {
   public partial class CriticalLabItem
      {
      private object parentContainer = null;
      private MainUI.MLDiagramPart _panel = null;

      /// <summary>
      /// The cast result is cached on the first successful lookup. While parentContainer is null or
      /// a RectTransform, this returns null and repeats the type check on every call.
      /// </summary>
      public MainUI.MLDiagramPart panel { get 
            {
            if (_panel == null && parentContainer != null && parentContainer is MainUI.MLDiagramPart)
               { _panel = (parentContainer as MainUI.MLDiagramPart); }
            return _panel;
            } 
         }
      /// <summary>
      /// Null when the row has no panel, so callers must check it before use.
      /// </summary>
      public Variant subjectMech { get => panel != null ? panel.owner.variant : null; }
      public object component;
      public Image main;
      private Text specialDeleteButtonFrame;
      private Text microWarning;
      private Button bttn;
      public Text label, tek, qty, ton, crt;
      public Toggle group1, group2, group3, group4, group5, group6;
      public ItemTabSizes minMaxHeight;
      public float height;
      private bool fatCritical = false;
      /// <summary>
      /// Prefers the panel's main rect; otherwise uses parentContainer itself when it is a
      /// RectTransform; otherwise null.
      /// </summary>
      private RectTransform parentContainerRect { get 
            {
            RectTransform rect = null;
            if (panel != null)
               { rect = panel.main.rectTransform; }
            else if (parentContainer != null && parentContainer is RectTransform)
               { rect = (parentContainer as RectTransform);}
            return rect;
            } }

      /// <summary>
      /// Without a panel there is no owning diagram, so this is false.
      /// </summary>
      private bool parentAllowsFatCriticals { get => panel != null ? panel.owner.fatCriticalDisplay : false; }
      /// <summary>
      /// True only when both the owning diagram and this item allow fat criticals. An item with no
      /// panel, such as a stockpile row, follows its own flag.
      /// </summary>
      private bool fAllowFatCriticals
         {
         // Traced: parent allows and fatCritical is true gives true; parent allows and fatCritical
         // is false gives false; parent disallows gives true only when panel is null and
         // fatCritical is true.
         get 
            {
            if (parentAllowsFatCriticals)
               {
               if (fatCritical) return parentAllowsFatCriticals;
               else return fatCritical;
               }
            else return panel == null && fatCritical;
            } 
         }
      public float weight
         {
         get
            {
            if (component != null)
               {
                  if (component is Critical) { return (component as Critical).weight; }
                  else if (component is CriticalBlueprint) { return (component as CriticalBlueprint).weight; }
                  else return 0f;
               }
            else { return 0f; }
            }
         }

      public CriticalBlueprint blueprint
         {
         get
            {
            if (component != null)
               {
               if (component is CriticalBlueprint) return (component as CriticalBlueprint);
               else if (component is Critical) return (component as Critical).blueprint;
               else return null;
               }
            else { return null; }
            }
         }

      public Critical critical
         {
         get
            {
            if (component != null)
               {
               if (component is Critical) return (component as Critical);
               else return null;
               }
            else { return null; }
            }
         }

      /// <summary>
      /// An installed Critical outside a panel reports 0 slots, while a blueprint reports its
      /// critsTotal whether or not a panel exists.
      /// </summary>
      public int crits
         {
         get
            {
            if (component != null)
               {
               if (component is Critical)
                  {
                  Critical c = (component as Critical);
                  if (panel != null)
                     {
                     return c.criticals;
                     }
                  else return 0;
                  }
               else if (component is CriticalBlueprint) { return (component as CriticalBlueprint).critsTotal; }
               else return 0;
               }
            else { return 0; }
            }
         }

      public int factoryCrits
         {
         get
            {
            if (component != null)
               {
               if (component is Critical)
                  {
                  Critical c = (component as Critical);
                  if (panel != null)
                  {
                     // Split modular customizable items count as one slot per row, whatever the
                     // part.
                     if (c.blueprint.isSplitModularCustomizable)
                     {
                        return 1;
                     }
                     // Asks the blueprint how many slots it needs in this panel's body part for
                     // the critical's own variant.
                     return blueprint.CriticalsNeeded(panel.part, critical.ownerVariant);
                  }
                  else return 0;
                  }
               else if (component is CriticalBlueprint) { return (component as CriticalBlueprint).critsTotal; }
               else return 0;
               }
            else { return 0; }
            }
         }

      private bool _groupsDisplay = false;

      /// <summary>
      /// "????" marks a null component or one of an unexpected type.
      /// </summary>
      public string componentName
         {
         get
            {
            if (component != null)
               {
               if (component is Critical) return (component as Critical).blueprint.name;
               else if (component is CriticalBlueprint) return (component as CriticalBlueprint).name;
               else return "????";
               }
            else { return "????"; }
            }
         }

      public MechLab mechLab
         {
         get
         {
         // Returns whatever mainUI.mechLab currently holds, which may be null.
         return mainUI.mechLab;
         }
      }

   private bool _statLabelDisplay = false;
      public Storage storage;

      private Color textColorGreen;
      private Color textColorGray;
      private Color textColorYellow;
      }
   }
