/*
 * Holds one question and its answer strings, and decides whether the question is visible by
 * checking an optional named trigger against a context borrowed from ContextModel.
 */
using System.Collections.Generic;

public class InquiryData
{
	/// <summary>
	/// Visible when no trigger name is set or the name resolves to no trigger; otherwise the
	/// trigger's condition decides, and the borrowed context is recycled before returning.
	/// </summary>
	public bool IsVisible()
	{
		if (string.IsNullOrEmpty(this.VisibilityTrigger))
		{
			return true;
		}
		Trigger trigger = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(this.VisibilityTrigger);
		if (trigger == null)
		{
			return true;
		}
		Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
		bool result = SingletonMonoBehaviour<TriggerModel>.Instance.CheckCondition(trigger, false, context);
		SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
		return result;
	}

	public string Question;

	public List<string> Answers;

	public string VisibilityTrigger;

	public string TriggerID;
}
