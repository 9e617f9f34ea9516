/*
 * Holds a school's raw relation value and adjusts it by the alliance record that SetAllianceData
 * looks up by ID. Until that call succeeds, GetActualValue returns 0. GetActualLevel maps whatever
 * GetActualValue returns to a level through AllianceModel.
 */
using UnityEngine;

public class AllianceRelationForSchool
{
	public int RelationValue;
    private AllianceData m_AllianceData;

    public void SetAllianceData(string allianceID)
    {
        m_AllianceData = AllianceModel.Instance.GetAllianceData(allianceID);
    }

    public int GetActualValue()
    {
        if (m_AllianceData == null)
        {
            return 0;
        }
        else if (m_AllianceData.DisableHostility)
        {
            //禁用敌对
            return Mathf.Clamp(RelationValue, 0, RelationValue);
        }
        else if (m_AllianceData.RelationLocked)
        {
            //联盟锁定部分关系值
            AllianceRelationInfo info = AllianceModel.Instance.GetRelationInfo(m_AllianceData.LockingRelationLevel);
            // The value is held inside the range of the locked level.
            return Mathf.Clamp(RelationValue,info.MinValue,info.MaxValue);
        }

        return RelationValue;
    }

	public AllianceRelationLevel GetActualLevel()
    {
        var value = GetActualValue();
        return AllianceModel.Instance.GetRelationInfo(value).Level;
    }
}
