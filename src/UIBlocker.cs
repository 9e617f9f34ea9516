/*
 * Mask image that gets a blur material from ResourcesManager in Init. SetColor and EnableBlur then
 * write that material's _Color and _Size, so Init must run first.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class UIBlocker : MonoBehaviour
{
	// 遮罩层会对该遮罩层底下的UI做出相关操作
	public Image mRevertMask;
	
	public void Init()
	{
		mRevertMask.material = Singleton<ResourcesManager>.Instance.GetInstance("BackBlurMaterial.mat") as Material;
	}

	public void SetColor(Color color)
	{
		mRevertMask.material.SetColor("_Color", color);
	}
	
	public void EnableBlur(bool enable)
	{
		if (enable)
		{
			mRevertMask.material.SetFloat("_Size", 0.8f);
		}
		else
		{
			mRevertMask.material.SetFloat("_Size", 0);
		}
	}
}
