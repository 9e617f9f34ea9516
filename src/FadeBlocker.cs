/*
 * Fades Image to opaque over fadeTime and back to transparent, ignoring time scale. The callback
 * runs at the fully opaque midpoint, and the object is destroyed when the fade ends.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FadeBlocker : MonoBehaviour
{
	public Image Image;


	public void StartFade(float fadeTime, UnityAction callback)
	{
		var sequence = DOTween.Sequence();
		sequence.Append(Image.DOFade(1f, fadeTime));
		sequence.Append(Image.DOFade(0f, fadeTime));
		sequence.InsertCallback(fadeTime, () =>
		{
			callback.Invoke();
		});
		sequence.OnComplete(() =>
		{
			Destroy(gameObject);
		});
		sequence.SetUpdate(true).SetAutoKill(true);
	}

}
