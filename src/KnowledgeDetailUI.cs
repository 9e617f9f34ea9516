/*
 * Fills a knowledge detail card from a KnowledgeSkillInfo, showing its name, description,
 * prerequisites and book text, and then either its teaching level cap or a flag saying it cannot
 * be taught.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class KnowledgeDetailUI : MonoBehaviour
{

    public TextMeshProUGUI NameText;
    public TextMeshProUGUI DescText;
    public TextMeshProUGUI PrerequisiteText;
    public TextMeshProUGUI BookText;

    public TextMeshProUGUI TeachLevelText;
    public GameObject UnableTeachFlag;
    public GameObject TeachLevelGO;
    public void ShowInfo(KnowledgeSkillInfo knowledgeSkillInfo)
    {
        NameText.text = knowledgeSkillInfo.GetName();
        DescText.text = knowledgeSkillInfo.GetDesc();
        PrerequisiteText.text = knowledgeSkillInfo.GetRequirementsText();
        // Hides the whole parent block when there are no prerequisites, so an empty section is not
        // shown.
        PrerequisiteText.rectTransform.parent.gameObject.SetActive(PrerequisiteText.text.Length > 0);
        BookText.text = knowledgeSkillInfo.GetBookText();
        // The book section is hidden the same way when the book text is empty.
        BookText.rectTransform.parent.gameObject.SetActive(BookText.text.Length > 0);

        // A cap of zero or less counts as unteachable: the flag is shown and the level row is
        // hidden.
        if (knowledgeSkillInfo.MaxTeachLevel > 0)
        {
            UnableTeachFlag.SetActive(false);
            TeachLevelGO.SetActive(true);
            TeachLevelText.SetText("传授（请教）上限：{0}", knowledgeSkillInfo.MaxTeachLevel);
        }
        else
        {
            UnableTeachFlag.SetActive(true);
            TeachLevelGO.SetActive(false);
        }
    }

}
