/*
 * Slides this object's children into place one after another each time it is enabled. After the
 * end of the frame, the children are captured once. Each is then moved _StartPosition world units
 * along up from its AnimatedButton StartPos (the default −10 places it 10 units below). After
 * _StartDelay, a MoveButton coroutine starts for each child, spaced by _TimeBeetwenButtons.
 */
using UnityEngine;
using System.Collections;

namespace Gun.Animation
{
    public class ButtonWaveAnimation : MonoBehaviour
    {
        [SerializeField]
        private float _StartDelay;
        [SerializeField]
        private float _TimeBeetwenButtons = 0.03f;
        [SerializeField]
        private float _StartPosition = -10f;
        [SerializeField]
        private float _PosLerpSpeed = 20f;

        Transform[] MenuButtons;

        Vector3[] MenuButtonsStartPositions;

        private AnimatedButton[] _menuButtonContainer = null;

        private void OnEnable()
        {
            StartCoroutine(StartAnimation());
        }

        private void InitButtons()
        {
            // MenuButtonsStartPositions also serves as the once-only setup flag, so children added
            // after the first enable are not animated.
            if (MenuButtonsStartPositions == null)
            {
                MenuButtons = new Transform[transform.childCount];
                MenuButtonsStartPositions = new Vector3[transform.childCount];
                _menuButtonContainer = new AnimatedButton[transform.childCount];
                for (int i = 0; i < _menuButtonContainer.Length; i++)
                {
                    _menuButtonContainer[i] = new AnimatedButton(transform.GetChild(i).gameObject);
                }

                for (int i = 0; i < transform.childCount; i++)
                {
                    MenuButtons[i] = transform.GetChild(i);
                    MenuButtonsStartPositions[i] = MenuButtons[i].position;
                }
            }

            for (int i = 0; i < _menuButtonContainer.Length; i++)
            {
                _menuButtonContainer[i].Transform.position = _menuButtonContainer[i].StartPos + (Vector3.up * _StartPosition);
            }
        }

        private IEnumerator StartAnimation()
        {
            yield return new WaitForEndOfFrame();
            InitButtons();
            yield return new WaitForSeconds(_StartDelay);
            for (int i = 0; i < _menuButtonContainer.Length; i++)
            {
                StartCoroutine(MoveButton(_menuButtonContainer[i].Transform, _menuButtonContainer[i].StartPos));
                yield return new WaitForSeconds(_TimeBeetwenButtons);
            }
        }

        private IEnumerator MoveButton(Transform button, Vector3 startPos)
        {
            // Stops when the button's and the target's distances from the world origin differ by
            // 0.001 or less, then snaps to the target. Each frame closes the fraction
            // _PosLerpSpeed * Time.fixedDeltaTime of the gap, for example 20 * 0.02 = 0.4 at a
            // 0.02 fixed step, whatever the frame time.
            while (Mathf.Abs(button.position.magnitude - startPos.magnitude) > 0.001f)
            {
                button.position = Vector3.Lerp(button.position, startPos, _PosLerpSpeed * Time.fixedDeltaTime);
                yield return null;
            }
            button.position = startPos;
        }
    }
}
