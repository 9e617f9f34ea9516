/*
 * Tracks one building's production: a queue of pending products, the jobs in progress, and which
 * character works each job. Validate must run first after loading, because it creates the private
 * character-to-job map and prunes entries whose recipe or item no longer resolves. UpdateStates
 * then advances each assigned job by game time in one-unit checks and lets Working put finished
 * output into the vault. When a job finishes, UpdateStates calls TryToProduce to give the freed
 * character its next job. TryToProduce first refills jobs left without a valid worker, then walks
 * the queue from the front, so queue order is priority.
 */
using System.Collections.Generic;

public class ProduceData
{
    /// <summary>
    /// Id of the building this production belongs to; passed to building, decoration and scheduling
    /// lookups and sent with the produce and building events.
    /// </summary>
    public int ID;
    [System.Obsolete]
    public Dictionary<int, ProduceWorkData> DispatchedChrMap;
    /// <summary>
    /// Jobs in progress, each holding a recipe, accumulated work, a check timer and the assigned
    /// character id, where -1 means unassigned.
    /// </summary>
    public List<ProduceWorkData> ProducingList;
    /// <summary>
    /// Queue of products to make; TryToProduce scans it from index 0, so an entry's position is its
    /// priority.
    /// </summary>
    public List<PendingProduct> ProductList;

    /// <summary>
    /// Character id to the job that character is working. It is only created in Validate, so
    /// Validate must run before any method that reads or writes it.
    /// </summary>
    private Dictionary<int, ProduceWorkData> DispatchedMap;

    /// <summary>
    /// Rebuilds the map from scratch and drops data that no longer resolves; repeating the call
    /// rebuilds the map the same way because it is cleared first.
    /// </summary>
    public void Validate()
    {
        if (DispatchedMap == null)
        {
            DispatchedMap = new Dictionary<int, ProduceWorkData>();
        }
        else
        {
            DispatchedMap.Clear();
        }

        if (ProducingList == null)
        {
            ProducingList = new List<ProduceWorkData>();
        }
        if (ProductList == null)
        {
            ProductList = new List<PendingProduct>();
        }
        // Backward loop so RemoveAt does not shift items not yet visited. A job whose recipe or
        // result item is gone is dropped; a job whose character is gone or has left the school is
        // kept but unassigned. If two jobs name the same character, the lower index is visited
        // last and ends up in the map.
        for (int i = ProducingList.Count - 1; i >= 0; i--)
        {
            ProduceWorkData produceWorkData = ProducingList[i];
            RecipeInfo recipeInfo = RecipeModel.Instance.GetRecipeInfoByID(produceWorkData.RecipeID);
            ItemInfo itemInfo;
            if (recipeInfo == null || !ItemModel.Instance.TryGetItemInfo(recipeInfo.ItemInfoID, out itemInfo))
            {
                ProducingList.RemoveAt(i);
                continue;
            }
            Character chrByID = CharacterModel.Instance.GetChrByID(produceWorkData.ChrID);
            if (chrByID == null || !chrByID.IsJoinedSchool())
            {
                produceWorkData.ChrID = -1;
            }
            else
            {
                DispatchedMap[chrByID.ID] = produceWorkData;
            }
        }
        // Queue entries are pruned by the same recipe and item check, again backward for safe
        // removal.
        for (int j = ProductList.Count - 1; j >= 0; j--)
        {
            PendingProduct pendingProduct = ProductList[j];
            RecipeInfo recipeInfo = RecipeModel.Instance.GetRecipeInfoByID(pendingProduct.RecipeID);
            if (recipeInfo == null || !ItemModel.Instance.TryGetItemInfo(recipeInfo.ItemInfoID, out ItemInfo itemInfo))
            {
                ProductList.RemoveAt(j);
            }
        }
    }

    /// <summary>
    /// Changes a job's worker while keeping the map in step. With -1 it removes the entry under the
    /// job's current ChrID, so ChrID has to be overwritten only after that removal.
    /// </summary>
    private void SetProducingChrId(ProduceWorkData produceWorkData, int chrId)
    {
        if (chrId == -1)
        {
            DispatchedMap.Remove(produceWorkData.ChrID);
        }
        else
        {
            DispatchedMap[chrId] = produceWorkData;
        }
        produceWorkData.ChrID = chrId;
    }

    /// <summary>
    /// Number of characters currently mapped to a job, not the number of jobs in ProducingList.
    /// </summary>
    public int GetWorkerAmount()
    {
        return DispatchedMap.Count;
    }

    /// <summary>
    /// Unassigns every job held by this character, leaving the jobs in the list for another worker;
    /// both events are sent even when nothing matched.
    /// </summary>
    public void RemoveChr(int chrId)
    {
        foreach (ProduceWorkData produceWorkData in ProducingList)
        {
            if (produceWorkData.ChrID == chrId)
            {
                SetProducingChrId(produceWorkData, -1);
            }
        }
        EventDispatcher.Broadcast("Produce.UpdateProducingList", ID);
        EventDispatcher.Broadcast("Building.UpdateBuildingItem", ID);
    }

    public bool TryGetProduceWorkData(int chrId, out ProduceWorkData produceWorkData)
    {
        return DispatchedMap.TryGetValue(chrId, out produceWorkData);
    }

    /// <summary>
    /// Once entries need work while PlannedAmount is positive. Remain entries keep stock topped up:
    /// inventory amount plus one per in-progress job of the same recipe is compared with
    /// PlannedAmount, e.g. planned 5, stock 3 and one job gives 4, so true; a second job makes it 5
    /// and false. An unknown recipe gives false, and any other plan type always gives true.
    /// </summary>
    public bool NeedProduce(PendingProduct product)
    {
        if (product.PlanType == ProducePlanType.Once)
        {
            if (product.PlannedAmount > 0)
            {
                return true;
            }
        }
        else if (product.PlanType == ProducePlanType.Remain)
        {
            RecipeInfo recipeInfo = RecipeModel.Instance.GetRecipeInfoByID(product.RecipeID);
            if (recipeInfo == null)
            {
                return false;
            }
            int num = ItemModel.Instance.GetInventoryItemAmountByProduceModel(recipeInfo.ItemInfoID);
            foreach (ProduceWorkData produceWorkData in ProducingList)
            {
                if (produceWorkData.RecipeID == recipeInfo.ID)
                {
                    num++;
                }
            }
            if (product.PlannedAmount > num)
            {
                return true;
            }
        }
        else
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Finds work for the character and reports whether it got any. Existing jobs come first: a
    /// leader takes the first job outright, unscheduling its previous worker, while others only
    /// take the first job whose worker is missing or has left the school. Otherwise the first queue
    /// entry that needs production, has materials, meets the required knowledge level and has the
    /// building decoration starts a new job.
    /// </summary>
    public bool TryToProduce(Character character, bool isLeader)
    {
        foreach (ProduceWorkData produceWorkData in ProducingList)
        {
            Character chrByID = CharacterModel.Instance.GetChrByID(produceWorkData.ChrID);
            if (isLeader)
            {
                ProduceModel.Instance.UnScheduleChr(ID, produceWorkData.ChrID);
                SetProducingChrId(produceWorkData, character.ID);
                return true;
            }
            if (chrByID == null || !chrByID.IsJoinedSchool())
            {
                SetProducingChrId(produceWorkData, character.ID);
                return true;
            }
        }
        for (int i = 0; i < ProductList.Count; i++)
        {
            PendingProduct pendingProduct = ProductList[i];
            if (NeedProduce(pendingProduct))
            {
                if (ItemModel.Instance.HasEnoughMaterials(pendingProduct.RecipeID))
                {
                    RecipeInfo recipeInfo = RecipeModel.Instance.GetRecipeInfoByID(pendingProduct.RecipeID);
                    RecipeTypeInfo recipeTypeInfo = RecipeModel.Instance.GetRecipeTypeInfo(recipeInfo.RecipeType);
                    if (character.GetKnowledgeLevel(recipeTypeInfo.RequiredKnowledge) >= recipeInfo.RequiredSkillLevel && RecipeModel.Instance.BuildingHasDecoration(ID, pendingProduct.RecipeID))
                    {
                        ProduceWorkData produceWorkData = new ProduceWorkData
                        {
                            CheckTime = 0f,
                            CurrentWorkAmount = 0f,
                            RecipeID = pendingProduct.RecipeID
                        };
                        ProducingList.Add(produceWorkData);
                        SetProducingChrId(produceWorkData, character.ID);
                        // SynthetizeItem is called for one unit as the job starts, before any work
                        // is done; Once entries then lose one planned unit and the event names the
                        // queue index that changed.
                        ItemModel.Instance.SynthetizeItem(pendingProduct.RecipeID, 1);
                        if (pendingProduct.PlanType == ProducePlanType.Once)
                        {
                            pendingProduct.PlannedAmount--;
                            EventDispatcher.Broadcast<int, int>("Produce.UpdateProductItem", ID, i);
                        }
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Per-tick driver. The loop runs backward because finished jobs are removed; jobs that
    /// TryToProduce appends land past the current index and wait for the next call. The building
    /// event is sent once at the end if any job was unassigned or finished.
    /// </summary>
    public void UpdateStates()
    {
        bool flag = false;
        for (int i = ProducingList.Count - 1; i >= 0; i--)
        {
            ProduceWorkData produceWorkData = ProducingList[i];
            if (produceWorkData.ChrID >= 0)
            {
                Character chrByID = CharacterModel.Instance.GetChrByID(produceWorkData.ChrID);
                if (chrByID == null || !chrByID.IsJoinedSchool())
                {
                    flag = true;
                    SetProducingChrId(produceWorkData, -1);
                }
                else
                {
                    // Game time accumulates until it reaches one unit; Working then uses the whole
                    // accumulated CheckTime, which is reset after every check whether or not the
                    // job finished.
                    produceWorkData.CheckTime += TimeModel.Instance.DeltaGameTime;
                    if (produceWorkData.CheckTime >= 1f)
                    {
                        if (Working(chrByID, produceWorkData))
                        {
                            flag = true;
                            // The finished job and its map entry are removed before TryToProduce,
                            // so the character counts as free while looking for its next job; if
                            // none is found the character is unscheduled.
                            ProducingList.RemoveAt(i);
                            DispatchedMap.Remove(chrByID.ID);
                            if (!TryToProduce(chrByID, false))
                            {
                                ProduceModel.Instance.UnScheduleChr(ID, chrByID.ID);
                            }
                            EventDispatcher.Broadcast<int>("Character.UpdateDispatch", chrByID.ID);
                            EventDispatcher.Broadcast<int>("Produce.UpdateProducingList", ID);
                        }
                        produceWorkData.CheckTime = 0f;
                    }
                }
            }
        }
        if (flag)
        {
            EventDispatcher.Broadcast<int>("Building.UpdateBuildingItem", ID);
        }
    }

    /// <summary>
    /// Applies one check's work to a job and returns true only when the job completed, whether the
    /// roll succeeded or failed. If the character's schedule no longer matches the recipe's
    /// dispatch type the job is unassigned; if only the current dispatch differs, the job just
    /// waits.
    /// </summary>
    private bool Working(Character character, ProduceWorkData produceWorkdata)
    {
        BuildingData buildingDataByID = BuildingModel.Instance.GetBuildingDataByID(ID);
        RecipeInfo recipeInfo = RecipeModel.Instance.GetRecipeInfoByID(produceWorkdata.RecipeID);
        RecipeTypeInfo recipeTypeInfo = RecipeModel.Instance.GetRecipeTypeInfo(recipeInfo.RecipeType);
        DispatchType dispatch = recipeTypeInfo.Dispatch;

        WorkData workData = SchoolModel.Instance.AddWorkData(character.ID);
        if (workData.Schedule != dispatch)
        {
            SetProducingChrId(produceWorkdata, -1);
            return false;
        }
        if (workData.Dispatch != dispatch)
        {
            return false;
        }

        int knowledgeLevel = character.GetKnowledgeLevel(recipeTypeInfo.RequiredKnowledge);

        int num2 = 0;
        // Building speed bonus in percent for the recipe's dispatch type; any other type gets no
        // bonus.
        switch (dispatch)
        {
            case DispatchType.Alchemy:
                num2 = buildingDataByID.GetProperty(BuildingProperty.AlchemySpeed);
                break;
            case DispatchType.Cooking:
                num2 = buildingDataByID.GetProperty(BuildingProperty.CookSpeed);
                break;
            case DispatchType.Tailor:
                num2 = buildingDataByID.GetProperty(BuildingProperty.TailorSpeed);
                break;
            case DispatchType.Handwork:
                num2 = buildingDataByID.GetProperty(BuildingProperty.HandworkSpeed);
                break;
            case DispatchType.Process:
                num2 = buildingDataByID.GetProperty(BuildingProperty.ProcessSpeed);
                break;
        }

        // Work = speed x CheckTime x (1 + bonus / 100); e.g. speed 2, CheckTime 1.05 and bonus 20
        // give 2 x 1.05 x 1.2 = 2.52.
        produceWorkdata.CurrentWorkAmount += character.GetWorkSpeed(dispatch) * produceWorkdata.CheckTime * (1f + num2 * 0.01f);
        // Progress is the finished fraction, or the raw work when WorkToMake is not positive,
        // which avoids dividing by zero.
        if (recipeInfo.WorkToMake > 0)
        {
            workData.Progress = produceWorkdata.CurrentWorkAmount / recipeInfo.WorkToMake;
        }
        else
        {
            workData.Progress = produceWorkdata.CurrentWorkAmount;
        }
        // With WorkToMake 0 or less the first check completes the job. Work resets to 0, and if
        // the item info is missing the job still counts as complete with no output.
        if (produceWorkdata.CurrentWorkAmount >= recipeInfo.WorkToMake)
        {
            produceWorkdata.CurrentWorkAmount = 0;

            ItemInfo itemInfo;
            if (ItemModel.Instance.TryGetItemInfo(recipeInfo.ItemInfoID, out itemInfo))
            {
                // Success when a random value in 0 to 1 exceeds the fail rate indexed by knowledge
                // level / 25, e.g. level 60 reads index 2.
                if (UnityEngine.Random.value > recipeTypeInfo.FailRate[knowledgeLevel / 25])
                {
                    // Units made: recipe amount plus a technology bonus truncated to an int.
                    int num3 = recipeInfo.Amount + (int)TechnologyModel.Instance.GetValue(recipeTypeInfo.TechValueProductCount);
                    if (itemInfo.Type == 2)
                    {
                        // Quality tier from knowledge above the clamped required level in steps of
                        // 25: knowledge 80 and required 30 give (80 - 30) / 25 = 2. A recipe's
                        // custom quality overrides it per unit.
                        int num4 = (knowledgeLevel - UnityEngine.Mathf.Clamp(recipeInfo.RequiredSkillLevel, 0, 325)) / 25;
                        for (int i = 0; i < num3; i++)
                        {
                            if (!recipeInfo.TryGetCustomQuality(out var qua))
                            {
                                qua = ProduceModel.Instance.GetQuality(num4);
                            }
                            if (ItemModel.Instance.TryGenerateEquipmentFromInfo(recipeInfo.ItemInfoID, qua, false, out ItemData eqiupmentData))
                            {
                                float excellentProbability = 0;
                                // The excellent chance only applies at quality 3 or more and is
                                // read from a table indexed by knowledge level / 25.
                                if (qua >= 3)
                                {
                                    excellentProbability = ItemModel.Instance.mGameData.ExcellentProbability[knowledgeLevel / 25];
                                }
                                eqiupmentData.GenerateRandomProperty(null, excellentProbability);
                                eqiupmentData.UpdateDurability();
                                ItemModel.Instance.Inventory[InventoryType.Vault].AddItem(2, eqiupmentData, true);
                            }
                        }
                    }
                    else if (itemInfo.Type == 7)
                    {
                        // Item type 7 uses the same quality rule but adds each unit as a separate
                        // vault item of that quality.
                        int num4 = (knowledgeLevel - UnityEngine.Mathf.Clamp(recipeInfo.RequiredSkillLevel, 0, 325)) / 25;
                        for (int i = 0; i < num3; i++)
                        {
                            if (!recipeInfo.TryGetCustomQuality(out var qua))
                            {
                                qua = ProduceModel.Instance.GetQuality(num4);
                            }

                            ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, recipeInfo.ItemInfoID, 1, qua);
                        }
                    }
                    else
                    {
                        // Other item types go into the vault as one entry of num3 units without a
                        // quality.
                        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, recipeInfo.ItemInfoID, num3);
                    }
                    string text = Singleton<LocalizationManager>.Instance.Format(recipeTypeInfo.FinishText, character.GetName(), itemInfo.GetFullName(num3));
                    SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(ID, text);
                    character.UpdateSchoolKnowledgeExpByWork(workData.Dispatch, 1f);
                }
                else
                {
                    // Failure records the failed text, adds the fail product if one is set and
                    // calls the experience update with an extra 0.5 argument.
                    string text2 = Singleton<LocalizationManager>.Instance.Format(recipeTypeInfo.FailedText, character.GetName(), itemInfo.GetText("Name"));
                    SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(ID, text2);
                    if (recipeTypeInfo.FailProductID != null)
                    {
                        ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, recipeTypeInfo.FailProductID);
                    }
                    character.UpdateSchoolKnowledgeExpByWork(workData.Dispatch, 1f, 0.5f);
                }
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false if the recipe is already queued; otherwise appends a Once entry for one unit
    /// at the lowest priority.
    /// </summary>
    public bool AddProduct(string recipeID)
    {
        foreach (PendingProduct pendingProduct in ProductList)
        {
            if (pendingProduct.RecipeID == recipeID)
            {
                return false;
            }
        }
        ProductList.Add(new PendingProduct
        {
            RecipeID = recipeID,
            PlannedAmount = 1,
            PlanType = ProducePlanType.Once
        });
        return true;
    }
    /// <summary>
    /// Moves an entry to the front so TryToProduce checks it first; index 0 and out-of-range
    /// indexes do nothing.
    /// </summary>
    public void ProductTop(int index)
    {
        if (index > 0 && ProductList.Count > index)
        {
            PendingProduct item = ProductList[index];
            ProductList.RemoveAt(index);
            ProductList.Insert(0, item);
        }
    }

    /// <summary>
    /// Cancels a job; an assigned worker is first unscheduled through ProduceModel for this
    /// building. Out-of-range indexes are ignored.
    /// </summary>
    public void RemoveProducingAt(int index)
    {
        if (index >= 0 && index < ProducingList.Count)
        {
            ProduceWorkData produceWorkData = ProducingList[index];
            if (produceWorkData.ChrID >= 0)
            {
                ProduceModel.Instance.UnScheduleChr(ID, produceWorkData.ChrID);
            }
            ProducingList.RemoveAt(index);
        }
    }
}
