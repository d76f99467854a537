/*
 * Shows or hides one blocking object through static calls. The latest instance registers itself in
 * Awake and starts hidden, and while locked, Block and Unblock leave the current state unchanged.
 */
using UnityEngine;

public class PopupCanvasBlocker : MonoBehaviour
{
   public static PopupCanvasBlocker Instance;
   
   private static bool _isLocked;

   private void Awake()
   {
      Instance = this;
      gameObject.SetActive(false);
   }
   
   private void OnDestroy()
   {
      Instance = null;
   }

   public static void Block()
   {
      if (Instance && !_isLocked)
      {
         Instance.gameObject.SetActive(true);
      }
   }

   public static void Unblock()
   {
      if (Instance && !_isLocked)
      {
         Instance.gameObject.SetActive(false);
      }
   }

   public static void Lock()
   {
      _isLocked = true;
   }

   public static void Unlock()
   {
      _isLocked = false;
   }
}
