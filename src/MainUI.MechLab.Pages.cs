/*
 * Per-frame visibility for the stockpile list, plus MechLab's item display, page enums and
 * delegate type. The list is hidden on the Overview page. On every other page it is shown and each
 * item is updated. With no mech lab it stays visible.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.Events;

public partial class MainUI
   {
   public partial class MechLab
      {
      public partial class ItemStockpileUI
         {
         public void Update()
            {
            bool dA = true;
            if (mainUI.mechLab != null)
               {
               if (mainUI.mechLab.page == MechLab.Page.Overview) dA = false;
               }
            if (dA)
               {
               main.gameObject.SetActive(true);
               foreach (var item in items) { item.Update(); }
               }
            else
               {
               main.gameObject.SetActive(false);
               }
            }
         }

      public enum ItemDisplayType { Weapon, Ammo, Equipment, Armor, Generic }
      public delegate void MultiDelegate();
      public enum Page { Overview, Weapons, Ammo, Equipment, Armor, Groups }
      }
   }
