/*
 * A Unity UI component that turns pointer clicks on a map entity into game actions. A left click
 * makes the entity the MapModel's interacting entity, opens the EntityDetail panel and fires two
 * click triggers with one shared context. A right click picks up item entities. Other buttons are
 * ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class UIEntityData : MonoBehaviour, IPointerClickHandler
{
    public string EntityID;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(EntityID);
            // An ID with no entity data makes the click do nothing.
            if (entityData != null)
            {
                SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity = entityData;
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EntityDetail);

                var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                context.SetObjectArg(ContextArgType.TriggerMapEntity, entityData);
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.AnyEntityClicked, context);
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.SpecificEntityClicked, context);
                // The context is recycled only after both triggers have used it.
                SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
            }
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(EntityID);
            if (entityData is ItemEntity itemEntity)
            {
                itemEntity.PickUp();
            }
        }
    }
    
}
