/*
 * Holds the runtime state of one planted field and advances it. UpdateWorkProgress adds progress
 * only while the assigned character is dispatched to cultivate, scaling the character's work speed
 * by the farm building's FarmSpeed bonus and adding it to the WorkProgress slot for the current
 * Status, so Status must stay a valid index into WorkProgress. SwitchState and SetLackSeed change
 * state and broadcast the field ID so listeners refresh. InitProducts rolls the crop's item pools
 * into Products and then scales every amount by the farm's amount ratio.
 */
using System.Collections.Generic;
using Custom;

public class CropData
{
    public ulong ModID;

    public int CropType;

    public int Status;

    public int ChrID;

    public float NextRandomEventCheckTime;

    public bool LackSeed;

    public float GrowedTime;

    public float[] WorkProgress;

    public int EventType;

    public Dictionary<string, int> Products;

    /// <summary>
    /// 更新耕种进度
    /// </summary>
    /// <param name="elapsedTime"></param>
    public void UpdateWorkProgress(float elapsedTime)
    {
        WorkData workData = SchoolModel.Instance.GetWorkData(ChrID);
        if (workData.Dispatch == DispatchType.Cultivate)
        {
            Character character = CharacterModel.Instance.GetChrByID(ChrID);
            float workSpeed = character.GetWorkSpeed(DispatchType.Cultivate);
            float progress = workSpeed * elapsedTime;
            BuildingData buildingData = BuildingModel.Instance.GetBuildingDataByID(FarmModel.Instance.mUserData.Data.ID);
            int farmSpeed = buildingData.GetProperty(BuildingProperty.FarmSpeed);
            // Example: speed 2 over 3 seconds gives 6, and a FarmSpeed of 50 multiplies by 1.5, so
            // 9 is added.
            progress *= 1f + farmSpeed * 0.01f;
            WorkProgress[Status] += progress;
            character.UpdateSchoolKnowledgeExpByWork(workData.Dispatch, elapsedTime, 1f, 0f);
        }
    }

    public void SwitchState(int fieldID, CropState state)
    {
        Status = (int)state;
        EventDispatcher.Broadcast<int>("Farm.UpdateStatus", fieldID);
    }

    public void SetLackSeed(int fieldID, bool lackSeed)
    {
        // Broadcasts only on an actual change, so repeating the same flag raises no event.
        if (LackSeed != lackSeed)
        {
            LackSeed = lackSeed;
            EventDispatcher.Broadcast<int>("Farm.UpdateStatus", fieldID);
        }
    }

    /// <summary>
    /// 生成产出
    /// </summary>
    public void InitProducts()
    {
        if (Products == null)
        {
            Products = new Dictionary<string, int>();
        }
        // Cleared before rolling so amounts from an earlier roll never carry into the new one.
        Products.Clear();
        CropInfo cropInfo = FarmModel.Instance.GetCropInfo(ModID, CropType);
        if (cropInfo?.Products != null)
        {
            foreach (ItemPool pool in cropInfo.Products)
            {
                pool.GenerateItem(Products);
            }
            // Keys are copied into a pooled list first, so the second loop enumerates that list
            // while writing into Products.
            using (ListPool<string>.Block(out List<string> keys))
            {
                foreach (var pair in Products)
                {
                    keys.Add(pair.Key);
                }
                float ratio = FarmModel.Instance.GetProductAmountRatio();
                foreach (string key in keys)
                {
                    // Example: an amount of 3 at ratio 1.5 gives 4.5, which is passed to
                    // Util.Round.
                    Products[key] = Util.Round(Products[key] * ratio);
                }
            }
        }
    }
}
