/*
 * Defines a scripted battle that starts together with listed helper characters. Apply can first
 * require a helper in the player's current region. It then shows the preset's messages and starts
 * the battle when they finish, or starts it at once when there are none. StartBattle puts the
 * player's dispatched characters and every helper in Normal state into a Kill battle, moving those
 * helpers to the player's location. It records the preset as triggered only when the battle was
 * prepared.
 */
using System.Collections.Generic;

public class ProvokeBattlePreset
{
  public int Id;
  public string Name;
  public List<string> Helpers;
  public string BattleId;
  public BattleSettings Settings;
  public List<MessageText> Messages;

  public void Apply(bool requireHelperInCurrentRegion)
  {
    if (requireHelperInCurrentRegion)
    {
      bool flag = false;
      foreach (string helper in this.Helpers)
      {
        CharacterEntity characterEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(helper) as CharacterEntity;
        // A helper counts only if it is a CharacterEntity in Normal state at the player's
        // position. One such helper is enough.
        if (characterEntity != null && characterEntity.State == EntityState.Normal && SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(characterEntity.LocationID, characterEntity.RegionID))
        {
          flag = true;
          break;
        }
      }
      if (!flag)
        return;
    }
    if (this.Messages != null && this.Messages.Count > 0)
    {
      QuestMessageData questMessageData = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Common);
      foreach (MessageText message in this.Messages)
        questMessageData.AddMessage(message, true);
      // The battle starts from the message panel's finish callback, so it begins only after all
      // the messages have run.
      questMessageData.OnFinish = new System.Action(this.StartBattle);
      SingletonMonoBehaviour<RecordModel>.Instance.ShowQuestMessage(questMessageData);
    }
    else
      this.StartBattle();
  }

  private void StartBattle()
  {
    List<int> intList1;
    // Both lists are borrowed from a pool and returned when their using blocks end, so they must
    // not be kept after StartBattle returns.
    using (ListPool<int>.Block(out intList1))
    {
      List<int> intList2;
      using (ListPool<int>.Block(out intList2))
      {
        intList1.AddRange((IEnumerable<int>) SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList);
        foreach (string helper in this.Helpers)
        {
          CharacterEntity entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(helper) as CharacterEntity;
          if (entityData != null && entityData.State == EntityState.Normal)
          {
            intList2.Add(entityData.TargetID);
            // Helpers are moved even if TryPrepareBattle then fails.
            SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID, SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID, entityData);
          }
        }
        if (!BattleManager.Instance.TryPrepareBattle(BattleType.Kill, 0UL, this.BattleId, this.Settings, intList1, intList2))
          return;
        SingletonMonoBehaviour<BattleModel>.Instance.AddProvokeBattleRecord(this.Id);
      }
    }
  }
}
