/*
 * Animates a text label with trailing or leading dots, cycling from none to three at a fixed
 * interval. The Start coroutine drives the loop. StartAnimation restarts it with new text, and
 * StopAnimation halts it and writes final text; isRunning guards the capture of the base text.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Gun.SimpleComponents
{
	public class WaitingAnim : MonoBehaviour 
	{
		[SerializeField]
		private Text _TextField;

		[SerializeField]
		private bool _AnimateOnStart = true;

		[SerializeField]
		private float _TimeBeetweenFrames = 0.5f;

		[SerializeField]
		private bool _DotsOnNewLine = false;

		[SerializeField]
		private bool _DotsOnTheLeft = false;

		private string startText;
		private const int LOOP_FRAME = 3;
		private int currentFrame = 0;
		private bool isRunning = false;

		IEnumerator Start()
		{
			if (_AnimateOnStart && !isRunning)
			{
                isRunning = true;

                // Waiting one frame means text assigned during the first frame becomes the
                // upper-cased base text.
                yield return null;
                startText = _TextField.text.ToUpper ();
			}

			while (_AnimateOnStart)
			{
				_TextField.text = startText;
				if (_DotsOnNewLine)
				{
					_TextField.text += "\n";
				}

				if (_DotsOnTheLeft)
				{
					var prefix = string.Empty;
					for (int i = 0; i < currentFrame; i++)
					{
						prefix += ".";
					}
					_TextField.text = prefix + _TextField.text;
				}
				else
				{
					for (int i = 0; i < currentFrame; i++)
					{
						_TextField.text += ".";
					}
				}

				// currentFrame runs 0, 1, 2, 3 and then wraps, so with base text WAIT the label
				// shows WAIT, WAIT., WAIT.., WAIT... and repeats.
				if (currentFrame == LOOP_FRAME)
				{
					currentFrame = 0;
				}
				else
				{
					currentFrame++;
				}
				yield return new WaitForSeconds(_TimeBeetweenFrames);
			}

			isRunning = false;
		}

		/// <summary>
		/// Unity stops coroutines when the object is deactivated, so the flag is cleared to let the
		/// next run capture text again.
		/// </summary>
		private void OnEnable(){
			isRunning = false;
		}

		public void StartAnimation(string textOnStart)
		{
			if (!string.IsNullOrEmpty(textOnStart))
			{
				_TextField.text = textOnStart;
			}
			_AnimateOnStart = true;

			if (gameObject.activeInHierarchy)
			{
                StopAllCoroutines();
                isRunning = false;
                StartCoroutine(Start());
			}
		}

		public void StopAnimation(string textOnStop)
		{
			StopAllCoroutines();
			isRunning = false;

			_TextField.text = textOnStop;
		}
	}
}
