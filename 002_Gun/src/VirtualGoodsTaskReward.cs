/*
 * Wraps a VirtualGoodsPack as a task reward. The constructor works out once what to display by
 * taking the first matching case among gears, skins, hard currency and soft currency, then lets a
 * custom icon path override the icon. Weapon icon names embed WEAPON_ICON_SEPARATOR, which
 * IsWeaponIcon detects and SetWeaponIcon splits apart to render a preview. Claim hands the goods
 * over and reports the claim.
 */
using System;
using UnityEngine;

public class VirtualGoodsTaskReward : TaskReward {

  private VirtualGoodsPack _goods;

  public VirtualGoodsTaskReward(VirtualGoodsPack goods) : base(String.Empty, String.Empty) {
    
    _goods = goods;
     
    // The label counts non-null gear slots, so a pack of [rifle, null, pistol] shows 2.
    int itemCounter = 0;

    if (_goods.Gears != null && _goods.Gears.Length > 0) {
      foreach (GearItem gear in _goods.Gears) {
        if(gear != null) {
          itemCounter++;
        }
      }

      // The name and icon come from the first non-null gear slot only, even when the pack holds
      // several gears.
      GearItem item = Array.Find(_goods.Gears, g => g != null);

      amountLabel = itemCounter.ToString();

      rewardName = item.gearName;
      if (item is WeaponItem) {
        WeaponItem tempWeaponItem = item as WeaponItem;
        // A weapon icon is the item key, then the separator, then a material name; for example,
        // key rifle with default material Std gives rifle#weaponStd.
        iconName = tempWeaponItem.itemKey + WEAPON_ICON_SEPARATOR;

        if (_goods.Skins != null && _goods.Skins.Length > 0) {
          // Takes the first pack skin, in pack order, whose uniqueKey is among this weapon's
          // available skins. If none matches, the icon ends with the bare separator.
          foreach (WeaponSkin skin in _goods.Skins) {
            if (skin != null) {
              bool isConnected = false;
              foreach (WeaponSkin availableSkin in tempWeaponItem.availableSkins) {
                if (availableSkin.uniqueKey == skin.uniqueKey) {
                  isConnected = true;
                  iconName += skin.inGameMaterialName;
                  break;
                }
              }
              if (isConnected) {
                break;
              }
            }
          }
        }
        else {
          iconName += tempWeaponItem.defaultSkinMaterialName;
        }
      }
      else {
        iconName = item.iconPath;
      }

    } else {
      // With no gears, a skin pack wins over currency, and only its first skin is shown, with an
      // empty amount label. If the pack has no skins and no currency either, the icon and label
      // stay empty from the base constructor and rewardName stays null.
      if (_goods.Skins != null && _goods.Skins.Length > 0) {
        WeaponSkin skin = _goods.Skins[0];
        amountLabel = String.Empty;
        rewardName = skin.displayName;

        // Without an EquipmentManager the owning weapon cannot be looked up, so the icon is left
        // empty.
        if (EquipmentManager.Instance == null) {
          iconName = String.Empty;
        } else {
          WeaponItem weapon = EquipmentManager.Instance.GetWeaponForSkin(skin);
          iconName = weapon.itemKey + WEAPON_ICON_SEPARATOR + skin.inGameMaterialName;
        }

      }
      else if (goods.HardCurrency > 0) {
        // Hard currency is checked before soft, so a pack holding both shows only the eagles
        // amount.
        rewardName = Localization.Get("eagles");
        amountLabel = goods.HardCurrency.ToString();
        iconName = "Case_of_Eagles";
      }
      else if (goods.SoftCurrency > 0) {
        rewardName = Localization.Get("coins");
        amountLabel = goods.SoftCurrency.ToString();
        iconName = "Case_of_Coins";
      }
    }
    // Runs after every branch, so a custom icon path replaces whatever icon was chosen above,
    // including a weapon icon.
    if(!String.IsNullOrEmpty(goods.CustomIconPath)) {
      iconName = goods.CustomIconPath;
    }
  }

  public WeaponItem Weapon {
    get {
      // Checks only slot 0, so a weapon held in a later slot yields null.
      if (ContainsWeapon()) {
        return _goods.Gears[0] as WeaponItem;
      }
      return null;
    } 
  }

  public bool ContainsWeapon() {
    return ContainsGears() && _goods.Gears[0] is WeaponItem;
  }
  
  public bool ContainsGears() {
    return _goods.Gears != null && _goods.Gears.Length > 0;
  }
  
  public bool ContainsSkin() {
    return _goods.Skins != null && _goods.Skins.Length > 0;
  }

  public float SoftCurrency {
    get {
      return _goods.SoftCurrency;
    }
  }
  
  public float HardCurrency {
    get {
      return _goods.HardCurrency;
    }
  }

  public static bool IsWeaponIcon(string iconName) {
    return iconName.Contains(WEAPON_ICON_SEPARATOR);
  }

  public static void SetWeaponIcon(string iconName, GameObject conatiner, float size = 1, Color? weaponGlowColor = null, Vector3? customPos = null, Vector3? customRot = null) {
    var separator = WEAPON_ICON_SEPARATOR;
    // Splits at the first separator: rifle#weaponStd gives weapon key rifle and Std for
    // GetSkinWithId. The separator must be present; without it IndexOf returns -1 and Substring
    // throws, and IsWeaponIcon can check for it first.
    string weaponKey = iconName.Substring(0, iconName.IndexOf(WEAPON_ICON_SEPARATOR));
    string skinUniqueKey = iconName.Substring(iconName.IndexOf(separator) + separator.Length);

    WeaponItem weaponItem = EquipmentManager.Instance.GetWeaponByItemKey(weaponKey);
    WeaponSkin skin = weaponItem.GetSkinWithId(skinUniqueKey);
    
    GearPreview preview = GearPreviewMeister.instance.GetOrInstantiateGearPreview(conatiner);
    // Position and rotation change only when given, and the rotation is built from Euler angles in
    // degrees.
    if(customPos != null) {
      preview.transform.localPosition = customPos.Value;
    }
    if(customRot != null) {
      preview.transform.localRotation = Quaternion.Euler(customRot.Value);
    }
    preview.Display2DIcon(weaponItem, skin, GearIconMode.BigResolution | GearIconMode.Glow, size, 13, weaponGlowColor);
  }

  public static void SetSpriteIcon(string iconName, UISprite container, int iconWidth = -1, int iconHeight = -1) {
    container.spriteName = iconName;
    container.GetComponent<AutoAtlas>().Refresh();
    container.keepAspectRatio = UIWidget.AspectRatioSource.Free;
    // MakePixelPerfect first sets the sprite to its native size under Free aspect. A positive
    // height or width then overrides that size. When both are given, width is applied last and its
    // aspect mode is the one that remains.
    container.MakePixelPerfect();
    if(iconHeight > 0) {
      container.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
      container.height = iconHeight;
    }
    if(iconWidth > 0) {
      container.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
      container.width = iconWidth;
    }
  }

  public override void Claim(string reason) {
    // The goods are absorbed before the analytics event is dispatched, so the event follows the
    // grant.
    TradeSupport.AbsorbGoods(_goods);
    Evt<string, VirtualGoodsPack>.Dispatch("GameAnalytics.DailyTaskRewardClaimed", reason, _goods);
  }
}
