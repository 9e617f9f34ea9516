/*
 * Edits a projectile as either an image sprite or an FX asset plus a speed, and returns a new
 * Projectile through the callback given to Show. The two toggles choose the kind, and each enables
 * only its own EditBtn. The chosen asset name lives in the Name text under that button, which
 * OnConfirm reads back as the projectile's Name. Init wires all listeners once, and Show fills the
 * controls from an existing projectile or from defaults.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PanelEditorProjectile : PanelBase
{
    public Toggle ImageToggle;
    public Toggle FXToggle;
    public InputField mInput;
    private Action<Projectile> Callback;

    public override void Init(params object[] args)
    {
        // These listeners only switch button interactability; Show uses SetIsOnWithoutNotify and
        // sets interactable itself, so it does not rely on them.
        ImageToggle.onValueChanged.AddListener((isOn) => {
            mContainer["root/Content/ImageRoot/EditBtn"].Button.interactable = isOn;
        });
        FXToggle.onValueChanged.AddListener((isOn) => {
            mContainer["root/Content/FXRoot/EditBtn"].Button.interactable = isOn;
        });
        mContainer["root/Content/ImageRoot/EditBtn"].SetButtonOnClick(() =>
        {
            PanelImagePicker panel = UIManager.Instance.OpenUnique(PanelEnum.ImagePicker) as PanelImagePicker;
            // Names are shown with a .png suffix: a sprite named arrow shows as arrow.png, and one
            // already named arrow.png is kept as is.
            panel.OnSelect = (AnimSprite s ) => {
                if (s.LongName.EndsWith(".png"))
                {
                    mContainer["root/Content/ImageRoot/EditBtn/Name"].TextMeshProUGUI.text = s.LongName;
                }
                else
                {
                    mContainer["root/Content/ImageRoot/EditBtn/Name"].TextMeshProUGUI.text = s.LongName + ".png";
                }
            };
        });
        mContainer["root/Content/FXRoot/EditBtn"].SetButtonOnClick(() =>
        {
            FXData FXInfo;
            // The current FX name is looked up so the picker can open on that asset; the picked
            // asset's LongName then replaces the shown name.
            EditableAssetsManager.GetFX(mContainer["root/Content/FXRoot/EditBtn/Name"].TextMeshProUGUI.text, out FXInfo);
            Action<IEditableAsset> FXInfoPickCallback = (IEditableAsset o) =>
            {
                FXData info = o as FXData;
                mContainer["root/Content/FXRoot/EditBtn/Name"].TextMeshProUGUI.text = info.LongName;
            };
            UIManager.Instance.OpenUnique(PanelEnum.EditableAssetPicker, EditableAssetType.FX, FXInfo, FXInfoPickCallback);
        });
        mInput.onEndEdit.AddListener((string value)=> {
            // Speed is forced into 1..100: 150 becomes 100, and text that fails to parse leaves 0,
            // which clamps to 1.
            int speed = 0;
            int.TryParse(value, out speed);
            speed = Mathf.Clamp(speed, 1, 100);
            mInput.text = speed.ToString();
        });
        mContainer["root/CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["root/ConfirmBtn"].SetButtonOnClick(OnConfirm);
    }

    public override void Show(params object[] args)
    {
        Projectile projectile;
        if (args[0] != null)
        {
            projectile = args[0] as Projectile;
        }
        else
        {
            projectile = null;
        }
        Callback = args[1] as Action<Projectile>; ;
        //刷新
        if (projectile!=null)
        {
            // Type 0 means image, and any other Type is shown as FX; the name goes only to the
            // matching side.
            ImageToggle.SetIsOnWithoutNotify(projectile.Type == 0);
            FXToggle.SetIsOnWithoutNotify(projectile.Type != 0);
            mContainer["root/Content/ImageRoot/EditBtn"].Button.interactable = (projectile.Type == 0);
            mContainer["root/Content/FXRoot/EditBtn"].Button.interactable = (projectile.Type != 0);
            mInput.text = projectile.Speed.ToString();
            mContainer["root/Content/ImageRoot/EditBtn/Name"].TextMeshProUGUI.text = projectile.Type == 0 ? projectile.Name : string.Empty;
            mContainer["root/Content/FXRoot/EditBtn/Name"].TextMeshProUGUI.text = projectile.Type !=0 ? projectile.Name : string.Empty;
        }
        else
        {
            ImageToggle.SetIsOnWithoutNotify(true);
            FXToggle.SetIsOnWithoutNotify(false);
            mContainer["root/Content/ImageRoot/EditBtn"].Button.interactable = true;
            mContainer["root/Content/FXRoot/EditBtn"].Button.interactable = false;
            // Defaults for a new projectile: image mode, speed 40, sprite projectile0.png.
            mInput.text = "40";
            mContainer["root/Content/ImageRoot/EditBtn/Name"].TextMeshProUGUI.text = "projectile0.png";
            mContainer["root/Content/FXRoot/EditBtn/Name"].TextMeshProUGUI.text = string.Empty;
        }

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

    public override void OnConfirm()
    {
        // Confirming with no name for the selected kind returns without calling back or closing.
        if (ImageToggle.isOn && string.IsNullOrEmpty(mContainer["root/Content/ImageRoot/EditBtn/Name"].TextMeshProUGUI.text)) { return; }
        if (!ImageToggle.isOn && string.IsNullOrEmpty(mContainer["root/Content/FXRoot/EditBtn/Name"].TextMeshProUGUI.text)) {  return; }
        // FX is written as Type 2; Speed parses the field text, which Show or the end-edit
        // listener fills with an integer.
        Projectile projectile = new Projectile
        {
            Type = ImageToggle.isOn ? 0 : 2,
            Speed = int.Parse(mInput.text),
            Name = ImageToggle.isOn ? mContainer["root/Content/ImageRoot/EditBtn/Name"].TextMeshProUGUI.text : mContainer["root/Content/FXRoot/EditBtn/Name"].TextMeshProUGUI.text
        };
        Callback(projectile);
        UIManager.Instance.Close(this);
    }
}
