/*
 * Tracks one wine batch. UpdateWorkProgress advances WorkProgress only while character ChrID is
 * dispatched to MakeWine, by that character's MakeWine work speed times the elapsed time, so speed
 * 2 over 0.5 adds 1. It also passes the elapsed time on for that character's school knowledge
 * gain.
 */
using System;

[Serializable]
public class WineData
{
    public string RecipeID;
    public int Status;
    public int ChrID;
    public int Harvest;
    public float FermentationTime;
    public float WorkProgress;
    public bool LackMaterial;
    
    public void UpdateWorkProgress(float elapsedTime)
    {
        var workData = SchoolModel.Instance.GetWorkData(ChrID);
        if (workData.Dispatch == DispatchType.MakeWine)
        {
            var chr = CharacterModel.Instance.GetChrByID(ChrID);
            
            // 知识经验增长
            var workSpeed = chr.GetWorkSpeed(DispatchType.MakeWine);
            var addExp = workSpeed * elapsedTime;
            WorkProgress += addExp;
            chr.UpdateSchoolKnowledgeExpByWork(workData.Dispatch, elapsedTime);
        }
    }
}
