/*
 * Highlights one screen region. Show takes a RectTransform from args[0] and adds its rect to
 * mMutiRect as fractions of this panel's size. With zero anchorMin, an offset of 100 and width 200
 * in a 1000-wide panel give x 0.1 and width 0.2.
 */
using UnityEngine;

public class PanelBlocker : PanelBase
{
	public MutiRect mMutiRect;
	
	public override void Init( params object[] args)
	{

	}
	
	public override void Show(params object[] args)
	{
		var instIDTrans = args[0] as RectTransform;
		float width = mContainer.rectTransform.rect.width;
		float height = mContainer.rectTransform.rect.height;
		mMutiRect.enabled = false;
		mMutiRect.Clear();
		Rect instIDRect = new Rect()
		{
			x = instIDTrans.anchorMin.x + instIDTrans.offsetMin.x / width,
			y = instIDTrans.anchorMin.y + instIDTrans.offsetMin.y / height,
			width = instIDTrans.rect.width / width,
			height = instIDTrans.rect.height / height
		};
		mMutiRect.AddRect(instIDRect);
		mMutiRect.enabled = true;
	}

	public override void Refresh(params object[] args)
	{

	}

	public override void Hide()
	{
		
	}

	public override void UnInit()
	{

	}

}
