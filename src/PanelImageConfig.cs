/*
 * Lets the user pick a runtime sprite from a searchable list and adjust its crop rectangle and
 * pivot by dragging on-screen handles. Selecting a sprite loads or creates a TextureImporter for
 * its name in the mod being edited. The four corner handles change the importer's rect in texture
 * pixels, and the pivot handle changes its pivot as 0..1 fractions of that rect. Panel units are
 * converted to texture pixels through PanelSize, the size at which the texture is shown. OnGUI
 * draws the rect outline and pivot cross every frame. Edits become a new sprite only when another
 * image is selected or the panel closes, and closing also saves the importers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Custom.Distribution;
using UnityEngine;
using UnityEngine.UI;

public class PanelImageConfig : PanelBase
{
	/// <summary>
	/// View references for one list row, filled once per row transform by ImageItemPool.
	/// </summary>
	private class ImageItem
	{
		public TransformContainer Container;
		public TransformContainer OnSelected;
		public Text NameText;
		public Image Image;
	}
	
	private class ImageItemPool : GenericObjectDictPool<Transform, ImageItem>
	{
		protected override ImageItem InstantiateObject()
		{
			ImageItem imageItem = new ImageItem();
			return imageItem;
		}

		/// <summary>
		/// Runs once per new key: finds the row's children by name and starts with the selection
		/// marker hidden.
		/// </summary>
		protected override void OnObjectInstantiate(Transform key, ImageItem obj)
		{
			var container = new TransformContainer(key);
			obj.Container = container;
			obj.OnSelected = container["OnSelected"];
			obj.OnSelected.SetActive(false);
			obj.NameText = container["NameText"].GetComponent<Text>();
			obj.Image = container["Image"].GetComponent<Image>();
		}
	}
	
	/// <summary>
	/// Sprites whose name contains the filter text; a list row index maps directly into this list.
	/// </summary>
	private List<AnimSprite> SearchResult;

	private InputField FilterInput;
	private ImageItemPool ItemDict;
	private ItemList ImageList;

	/// <summary>
	/// The drag handlers and UpdateHandlePos use CurSelect and CurImporter without null checks.
	/// This holds because UpdateHandle activates the handles only while both are set.
	/// </summary>
	private AnimSprite CurSelect = null;
	private TextureImporter CurImporter = null;
	/// <summary>
	/// Row view that currently shows the selection marker; it is reassigned when a recycled row is
	/// rebound to the selected sprite.
	/// </summary>
	private ImageItem CurSelectItem;

	private Text NameText;
	private RawImage PanelImage;
	
	private TransformContainer PivotConfigPanel;
	private TransformContainer LDHandle;
	private TransformContainer RDHandle;
	private TransformContainer LUHandle;
	private TransformContainer RUHandle;
	private TransformContainer PivotHandle;
	/// <summary>
	/// PanelStartSize is the layout size of PivotConfigPanel read in Init, the largest area the
	/// image may fill. PanelSize is the displayed image size set by UpdatePanelImage and used to
	/// map panel units to texture pixels.
	/// </summary>
	private static Vector2 PanelStartSize;
	private static Vector2 PanelSize;

	private static Color RectColor = Color.green;
	private static Color PivotColor = Color.yellow;

	private static Vector2 HandleSize = new Vector2(20, 20);
	/// <summary>
	/// HandleSize is in panel units. MinSize is in texture pixels and keeps the rect at least that
	/// wide and high while dragging, where the texture allows.
	/// </summary>
	private static Vector2 MinSize = new Vector2(10, 10);
	
	private static class UIElement
	{
		public const string BGPanel = "BGPanel";
		public const string ListRoot = "ListRoot";
		public const string ListView = "ListView";
		public const string CloseBtn = "CloseBtn";
		public const string FilterInput = "FilterInput";
		public const string ImageItem = "ImageItem";
		public const string OnSelected = "OnSelected";
		public const string NameText = "NameText";
		public const string Image = "Image";
		public const string ConfigPanel = "ConfigPanel";
		public const string ConfigItem = "ConfigItem";
		
		public const string PivotConfigPanel = "PivotConfigPanel";
		public const string LDHandle = "LDHandle";
		public const string RDHandle = "RDHandle";
		public const string LUHandle = "LUHandle";
		public const string RUHandle = "RUHandle";
		public const string PivotHandle = "PivotHandle";
	}

	public override void Init(params object[] args)
	{
		glMat = new Material(Shader.Find("Hidden/Internal-Colored"));
		
		TransformContainer bgPanel = mContainer[UIElement.BGPanel];

		var closeBtn = mContainer[UIElement.CloseBtn];
		closeBtn.SetButtonOnClick(OnCloseBtnClick);
		
		FilterInput = mContainer[UIElement.FilterInput].GetComponent<InputField>();

		var listView = mContainer[UIElement.ListView];
		ImageList = listView.GetComponent<ItemList>();
		ImageList.Init(InitImageItem);

		TransformContainer ImageItemTemplate = listView[UIElement.ImageItem];
		ItemDict = new ImageItemPool();

		var configPanel = bgPanel[UIElement.ConfigPanel];
		NameText = configPanel[UIElement.NameText].GetComponent<Text>();
		PanelImage = configPanel[UIElement.Image].GetComponent<RawImage>();

		PivotConfigPanel = configPanel[UIElement.PivotConfigPanel];
		// Read once here, before any image resizes the RawImage, so it remains the fitting limit.
		PanelStartSize = PivotConfigPanel.rectTransform.rect.size;
		LDHandle = PivotConfigPanel[UIElement.LDHandle];
		RDHandle = PivotConfigPanel[UIElement.RDHandle];
		LUHandle = PivotConfigPanel[UIElement.LUHandle];
		RUHandle = PivotConfigPanel[UIElement.RUHandle];
		PivotHandle = PivotConfigPanel[UIElement.PivotHandle];

		NameText.text = "";
	}

	public override void Show(params object[] args)
	{
		// Six lines: DrawPivot uses the first four for the rect outline and the last two for the
		// pivot cross.
		Lines = new List<GUILine>();
		for (int i = 0; i < 6; i++)
		{
			Lines.Add(new GUILine());
		}
		
		CurSelect = null;
		CurSelectItem = null;
		CurImporter = null;
		FilterInput.text = "";
		// A listener is added on each Show and Hide clears it with RemoveAllListeners, so
		// listeners don't pile up across openings.
		FilterInput.onValueChanged.AddListener(s => OnSearch());
		// Run once so the list is filled before any typing.
		OnSearch();
		
		// With no texture yet, the image takes the full start size and the handles stay hidden
		// until something is selected.
		UpdatePanelImage(null);
		UpdateHandle();

		// All corner drags use the same conversion: delta / PanelSize gives a fraction of the
		// displayed image, and times the texture size gives pixels. For example, a 200x100 texture
		// shown at 100x50 and dragged 10 units right moves the edge 20 pixels. Bottom-left moves
		// xMin and yMin, each clamped between 0 and the opposite edge minus MinSize, floored at 0.
		LDHandle.SetOnDrag((o, e) =>
		{
			Vector2 rectSize = PanelSize;
			Vector2 texSize = new Vector2((float)CurSelect.Sprite.texture.width, CurSelect.Sprite.texture.height);
			Vector2 delta = e.delta;
			Vector2 deltaProgress = new Vector2(delta.x / rectSize.x, delta.y / rectSize.y);
			Vector2 deltaPixel = new Vector2(deltaProgress.x * texSize.x, deltaProgress.y * texSize.y);
			Vector2 lastMin = CurImporter.rect.min;
			Vector2 lastMax = CurImporter.rect.max;
			
			lastMin.x = Mathf.Clamp(lastMin.x + deltaPixel.x, 0, Mathf.Max(0, lastMax.x - MinSize.x));
			lastMin.y = Mathf.Clamp(lastMin.y + deltaPixel.y, 0, Mathf.Max(0, lastMax.y - MinSize.y));
			// Assigning min and then max on an empty Rect yields exactly those corners, so the
			// edges this handle doesn't move stay where they were.
			CurImporter.rect = new Rect()
			{
				min = lastMin,
				max = lastMax,
			};
			UpdateHandlePos();
		});
		// Bottom-right moves xMax and yMin. xMax stays between xMin plus MinSize (capped at the
		// texture width) and the texture width.
		RDHandle.SetOnDrag((o, e) =>
		{
			Vector2 rectSize = PanelSize;
			Vector2 texSize = new Vector2((float)CurSelect.Sprite.texture.width, CurSelect.Sprite.texture.height);
			Vector2 delta = e.delta;
			Vector2 deltaProgress = new Vector2(delta.x / rectSize.x, delta.y / rectSize.y);
			Vector2 deltaPixel = new Vector2(deltaProgress.x * texSize.x, deltaProgress.y * texSize.y);
			Vector2 lastMin = CurImporter.rect.min;
			Vector2 lastMax = CurImporter.rect.max;
			
			lastMax.x = Mathf.Clamp(lastMax.x + deltaPixel.x, Mathf.Min(lastMin.x + MinSize.x, texSize.x), texSize.x);
			lastMin.y = Mathf.Clamp(lastMin.y + deltaPixel.y, 0, Mathf.Max(0, lastMax.y - MinSize.y));
			CurImporter.rect = new Rect()
			{
				min = lastMin,
				max = lastMax,
			};
			UpdateHandlePos();
		});
		// Top-left moves xMin and yMax. yMax stays between yMin plus MinSize (capped at the
		// texture height) and the texture height.
		LUHandle.SetOnDrag((o, e) =>
		{
			Vector2 rectSize = PanelSize;
			Vector2 texSize = new Vector2((float)CurSelect.Sprite.texture.width, CurSelect.Sprite.texture.height);
			Vector2 delta = e.delta;
			Vector2 deltaProgress = new Vector2(delta.x / rectSize.x, delta.y / rectSize.y);
			Vector2 deltaPixel = new Vector2(deltaProgress.x * texSize.x, deltaProgress.y * texSize.y);
			Vector2 lastMin = CurImporter.rect.min;
			Vector2 lastMax = CurImporter.rect.max;
			
			lastMin.x = Mathf.Clamp(lastMin.x + deltaPixel.x, 0, Mathf.Max(0, lastMax.x - MinSize.x));
			lastMax.y = Mathf.Clamp(lastMax.y + deltaPixel.y,  Mathf.Min(texSize.y, lastMin.y + MinSize.y), texSize.y);
			CurImporter.rect = new Rect()
			{
				min = lastMin,
				max = lastMax,
			};
			UpdateHandlePos();
		});
		// Top-right moves xMax and yMax. Each is capped at the texture size and kept MinSize past
		// the matching min edge where there is room.
		RUHandle.SetOnDrag((o, e) =>
		{
			Vector2 rectSize = PanelSize;
			Vector2 texSize = new Vector2((float)CurSelect.Sprite.texture.width, CurSelect.Sprite.texture.height);
			Vector2 delta = e.delta;
			Vector2 deltaProgress = new Vector2(delta.x / rectSize.x, delta.y / rectSize.y);
			Vector2 deltaPixel = new Vector2(deltaProgress.x * texSize.x, deltaProgress.y * texSize.y);
			Vector2 lastMin = CurImporter.rect.min;
			Vector2 lastMax = CurImporter.rect.max;
			
			lastMax.x = Mathf.Clamp(lastMax.x + deltaPixel.x, Mathf.Min(texSize.x, lastMin.x + MinSize.x), texSize.x);
			lastMax.y = Mathf.Clamp(lastMax.y + deltaPixel.y, Mathf.Min(texSize.y, lastMin.y + MinSize.y), texSize.y);
			CurImporter.rect = new Rect()
			{
				min = lastMin,
				max = lastMax,
			};
			UpdateHandlePos();
		});
		// The pivot is a fraction of the rect, so the delta is divided by the rect's displayed
		// size. With a 200-pixel texture shown 100 wide and a 100-pixel rect, the rect spans 50
		// units, so a 5-unit drag adds 0.1. The result is then clamped to 0..1.
		PivotHandle.SetOnDrag((o, e) =>
		{
			Vector2 rectSize = PanelSize;
			Vector2 rectInTex = CurImporter.rect.size;
			Vector2 texSize = new Vector2((float)CurSelect.Sprite.texture.width, CurSelect.Sprite.texture.height);
			Vector2 delta = e.delta;
			Vector2 deltaProgress = new Vector2(delta.x / rectSize.x / rectInTex.x * texSize.x, delta.y / rectSize.y / rectInTex.y * texSize.y);
			CurImporter.pivot = new Vector2(Mathf.Clamp01(CurImporter.pivot.x + deltaProgress.x), Mathf.Clamp01(CurImporter.pivot.y + deltaProgress.y));
			UpdateHandlePos();
		});
	}

	public override void Refresh(params object[] args)
	{
	}

	public override void Hide()
	{
		// Returns all row views to the pool and empties the list before the filter listener is
		// dropped.
		CurSelectItem = null;
		ItemDict.RecycleAll();
		ImageList.SetDynamicTotalCount(0);
		FilterInput.onValueChanged.RemoveAllListeners();
		CurSelect = null;
	}

	public override void UnInit()
	{
		// The 1x1 line texture is created lazily in DrawLine and lives across Show and Hide, so it
		// is destroyed only here.
		if (lineTexture != null)
			Destroy(lineTexture);
		lineTexture = null;
	}

	private void OnSearch()
	{
		string keyWord = FilterInput.text;
		// Case-sensitive substring match on the sprite name. Setting the count makes the list
		// rebind its rows through InitImageItem.
		SearchResult = EditableAssetsManager.RuntimeSprites.Values.Where(sp => sp.Name.Contains(keyWord)).ToList();
		ImageList.SetDynamicTotalCount(SearchResult.Count);
	}

	private void SelectImage(AnimSprite sp, ImageItem item)
	{
		//应用上一张调整
		if (CurSelect != null && CurSelectItem != null)
		{
			ApplyCurImporter();

			// The previous row may have been recycled, so its marker is cleared only if the pool
			// still maps its transform.
			if (ItemDict.TryGetValue(CurSelectItem.Container.transform, out var cell))
			{
				cell.OnSelected.SetActive(false);
			}
		}
		
		CurSelect = sp;
		CurSelectItem = item;
		item.OnSelected.SetActive(true);

		var importer = ModManager.CurInEditMod.Importer;
		
		// Importers are keyed by sprite name in the mod being edited. A missing entry, or one
		// whose rect is larger than the texture in either dimension, is replaced by a fresh
		// importer built from the texture size.
		if (!importer.SimpleNameToImporterDict.TryGetValue(sp.Name, out CurImporter))
		{
			CurImporter = new TextureImporter(new Vector2((float)sp.Sprite.texture.width, sp.Sprite.texture.height));
			importer.SimpleNameToImporterDict[sp.Name] = CurImporter;
		}
		else if(CurImporter.rect.width > sp.Sprite.texture.width || CurImporter.rect.height > sp.Sprite.texture.height)
		{
			CurImporter = new TextureImporter(new Vector2((float)sp.Sprite.texture.width, sp.Sprite.texture.height));
			importer.SimpleNameToImporterDict[sp.Name] = CurImporter;
		}
		Debug.Log($"{CurImporter.rect} {CurImporter.pivot}");
		// The image is resized first because UpdateHandle places the handles from PanelSize.
		UpdatePanelImage(sp.Sprite.texture);
		UpdateHandle();
	}

	private void UpdatePanelImage(Texture tex)
	{
		PanelImage.texture = tex;
		if (tex != null)
		{
			// Fits the texture inside PanelStartSize, keeping its aspect ratio and never enlarging
			// it. Wider images are limited by width and others by height. With a 400x300 start
			// size, an 800x200 texture (ratio 4) shows at 400x100, while a 100x50 one keeps its
			// own size.
			float ratio = (float)tex.width / (float)tex.height;
			
			if (ratio > 1)
			{
				if (tex.width > PanelStartSize.x)
				{
					PanelSize.x = PanelStartSize.x;
					PanelSize.y = PanelSize.x / ratio;
				}
				else
				{
					PanelSize.x = tex.width;
					PanelSize.y = tex.height;
				}
			}
			else
			{
				if (tex.height > PanelStartSize.y)
				{
					PanelSize.y = PanelStartSize.y;
					PanelSize.x = PanelSize.y * ratio;
				}
				else
				{
					PanelSize.x = tex.width;
					PanelSize.y = tex.height;
				}
			}

			// The rect's position is left at 0,0, the same origin that UpdateHandlePos computes
			// the handle rects from.
			PanelUtil.SetByRelateToParentRect(PivotConfigPanel.rectTransform, PanelImage.rectTransform, new Rect()
			{
				size = PanelSize
			});
		}
		else
		{
			PanelSize = PanelStartSize;
			PanelUtil.SetByRelateToParentRect(PivotConfigPanel.rectTransform, PanelImage.rectTransform, new Rect()
			{
				size = PanelSize
			});
		}
	}
	
	private void UpdateHandle()
	{
		// Handles are active only when there is a texture and an importer, which guards every drag
		// handler and UpdateHandlePos.
		if (CurSelect?.Sprite?.texture != null && CurImporter != null)
		{
			LDHandle.SetActive(true);
			RDHandle.SetActive(true);
			LUHandle.SetActive(true);
			RUHandle.SetActive(true);
			PivotHandle.SetActive(true);
			UpdateHandlePos();
		}
		else
		{
			LDHandle.SetActive(false);
			RDHandle.SetActive(false);
			LUHandle.SetActive(false);
			RUHandle.SetActive(false);
			PivotHandle.SetActive(false);
		}
	}

	private void UpdateHandlePos()
	{
		Rect rect = CurImporter.rect;
		Vector2 pivot = CurImporter.pivot;
		Vector2 texSize = new Vector2((float)CurSelect.Sprite.texture.width, CurSelect.Sprite.texture.height);
		Vector2 panelSize = PanelSize;
		
		// Maps texture pixels into panel units by scaling with PanelSize / texture size; the pivot
		// is placed at its fraction of the mapped rect.
		Vector2 rectSize = new Vector2(rect.size.x / texSize.x * panelSize.x, rect.size.y / texSize.y * panelSize.y);
		Vector2 rectMin = new Vector2(rect.xMin / texSize.x * panelSize.x, rect.yMin / texSize.y * panelSize.y);
		Vector2 rectMax = rectMin + rectSize;
		Vector2 pivotPos = rectMin + new Vector2(pivot.x * rectSize.x, pivot.y * rectSize.y);

		// Each handle is a HandleSize square centred on its corner or on the pivot.
		PanelUtil.SetByRelateToParentRect(PivotConfigPanel.rectTransform, LDHandle.rectTransform, new Rect()
		{
			size = HandleSize,
			center = rectMin
		});
		PanelUtil.SetByRelateToParentRect(PivotConfigPanel.rectTransform, RDHandle.rectTransform, new Rect()
		{
			size = HandleSize,
			center = new Vector2(rectMax.x, rectMin.y)
		});
		PanelUtil.SetByRelateToParentRect(PivotConfigPanel.rectTransform, LUHandle.rectTransform, new Rect()
		{
			size = HandleSize,
			center = new Vector2(rectMin.x, rectMax.y)
		});
		PanelUtil.SetByRelateToParentRect(PivotConfigPanel.rectTransform, RUHandle.rectTransform, new Rect()
		{
			size = HandleSize,
			center = new Vector2(rectMax.x, rectMax.y)
		});
		PanelUtil.SetByRelateToParentRect(PivotConfigPanel.rectTransform, PivotHandle.rectTransform, new Rect()
		{
			size = HandleSize,
			center = pivotPos
		});
	}
	
	private void ApplyCurImporter()
	{
		// Builds a new sprite from the same texture using the importer's rect and pivot, then
		// destroys the old sprite object; the texture itself is kept.
		if (CurSelect?.Sprite?.texture != null && CurImporter != null)
		{
			var sprite = CurSelect.Sprite;
			CurSelect.Sprite = CurImporter.CreateSprite(sprite.texture);
			Destroy(sprite);
		}
	}
	
	private void OnCloseBtnClick()
	{
		// Drags change only the importer, so the current edits are baked into a sprite before
		// saving.
		ApplyCurImporter();
		ModManager.CurInEditMod.SaveTexImporter();

		SingletonMonoBehaviour<UIManager>.Instance.Close(this);
	}

	private Material glMat;

	private void OnGUI()
	{
		DrawPivot();
	}

	/// <summary>
	/// Truncates to whole pixels and flips y, because screen points count y from the bottom and
	/// IMGUI counts it from the top.
	/// </summary>
	Vector2 setPoint(Vector2 point) {
		point.x = (int)point.x;//写整数
		point.y = Screen.height - (int)point.y;//写整数
		return point;
	}

	/// <summary>
	/// Length of the line most recently passed to setLinePoints; DrawLine uses it as the drawn
	/// length.
	/// </summary>
	private float length;

	private Texture2D lineTexture;

	/// <summary>
	/// GUILine is a struct passed by value, so only length outlives this call; DrawLine converts
	/// the original endpoints itself.
	/// </summary>
	void setLinePoints(GUILine line) {
		line.startPt = setPoint(line.startPt);
		line.endPt = setPoint(line.endPt);
		length = (line.startPt - line.endPt).magnitude;
	}
		
	void DrawLine(Vector2 pointA, Vector2 pointB, Color color) {
		//得到屏幕坐标
		pointA = setPoint(pointA);
		pointB = setPoint(pointB);
		//定义一张图贴
		if (lineTexture == null)
			lineTexture = new Texture2D(1, 1);
		Texture2D texture = lineTexture;
		// The rotation is applied to GUI.matrix, so the matrix is saved here and restored after
		// drawing; GUI.color keeps the last colour.
		Matrix4x4 matrixBackup = GUI.matrix;
		float width = 1;
		GUI.color = color;

		//求出反正切
		float angle = Mathf.Atan2(pointB.y - pointA.y, pointB.x - pointA.x) * 180 / 3.1415927f;
		//旋转这些内容得到的GUIUtility。旋转角度
		GUIUtility.RotateAroundPivot(angle, pointA);
		//GUI的填充精灵
		GUI.DrawTexture(new Rect(pointA.x, pointA.y, length, width), texture);

		GUI.matrix = matrixBackup;
	}

	private List<GUILine> Lines;

	private void DrawPivot()
	{
		if (CurSelect?.Sprite?.texture != null && CurImporter != null)
		{
			// Projects the importer rect from texture pixels onto the image's world rect, then
			// turns the corners into screen points. With a null camera, world x and y are taken as
			// screen positions.
			Rect pr = PanelUtil.GetWorldRect(PanelImage.rectTransform);

			Vector2 texSize = new Vector2((float)CurSelect.Sprite.texture.width, CurSelect.Sprite.texture.height);
			Rect urect = CurImporter.rect;
			Vector2 upivot = CurImporter.pivot;
			
			Vector2 size = new Vector2(urect.size.x / texSize.x * pr.width, urect.size.y / texSize.y * pr.height);
			Vector2 min = new Vector2(urect.xMin / texSize.x * pr.width, urect.yMin / texSize.y * pr.height) + pr.min;
			Vector2 max = min + size;
			Vector2 pivot = min + new Vector2(upivot.x * size.x, upivot.y * size.y);

			Lines[0] = new GUILine
			{
				startPt = RectTransformUtility.WorldToScreenPoint(null, new Vector3(min.x, min.y, 1f)), 
				endPt = RectTransformUtility.WorldToScreenPoint(null, new Vector3(min.x, max.y, 1f))
			};
			Lines[1] = new GUILine
			{
				startPt = RectTransformUtility.WorldToScreenPoint(null, new Vector3(min.x, min.y, 1f)), 
				endPt = RectTransformUtility.WorldToScreenPoint(null, new Vector3(max.x, min.y, 1f))
			};
			Lines[2] = new GUILine
			{
				startPt = RectTransformUtility.WorldToScreenPoint(null, new Vector3(max.x, max.y, 1f)), 
				endPt = RectTransformUtility.WorldToScreenPoint(null, new Vector3(max.x, min.y, 1f))
			};
			Lines[3] = new GUILine
			{
				startPt = RectTransformUtility.WorldToScreenPoint(null, new Vector3(max.x, max.y, 1f)), 
				endPt = RectTransformUtility.WorldToScreenPoint(null, new Vector3(min.x, max.y, 1f))
			};
			Lines[4] = new GUILine
			{
				startPt = RectTransformUtility.WorldToScreenPoint(null, new Vector3(min.x, pivot.y, 1f)), 
				endPt = RectTransformUtility.WorldToScreenPoint(null, new Vector3(max.x, pivot.y, 1f))
			};
			Lines[5] = new GUILine
			{
				startPt = RectTransformUtility.WorldToScreenPoint(null, new Vector3(pivot.x, min.y, 1f)), 
				endPt = RectTransformUtility.WorldToScreenPoint(null, new Vector3(pivot.x, max.y, 1f))
			};

			for (int i = 0; i < 4; i++)
			{
				GUILine line = Lines[i];
				// This sets length from the current line before DrawLine reads it, so the two
				// calls must stay in this order.
				setLinePoints(line);
				DrawLine(line.startPt, line.endPt, RectColor);
			}

			for (int i = 4; i < 6; i++)
			{
				GUILine line = Lines[i];
				setLinePoints(line);
				DrawLine(line.startPt, line.endPt, PivotColor);
			}
		}
	}
	
	private void InitImageItem(Transform trans, int index)
	{
		// The index comes from the list and indexes SearchResult, which OnSearch keeps in step
		// with the total count.
		var sp = SearchResult[index];
		var imageItem = ItemDict.Get(trans);
		imageItem.Image.sprite = sp.Sprite;
		// Thumbnails fit in 140x113 and keep their aspect ratio, with the larger dimension picking
		// which limit applies. For example, a 280x100 sprite becomes 140x50.
		if (sp.Sprite.rect.width > 140 || sp.Sprite.rect.height > 113)
		{
			if (sp.Sprite.rect.width > sp.Sprite.rect.height)
			{
				float ratio = sp.Sprite.rect.width / 140;
				imageItem.Image.rectTransform.sizeDelta = new Vector2(140, sp.Sprite.rect.height / ratio);
			}
			else
			{
				float ratio = sp.Sprite.rect.height / 113;
				imageItem.Image.rectTransform.sizeDelta = new Vector2(sp.Sprite.rect.width / ratio, 113);
			}
		}
		else
		{
			imageItem.Image.rectTransform.sizeDelta = new Vector2(sp.Sprite.rect.width, sp.Sprite.rect.height);
		}
		
		imageItem.NameText.text = sp.Name;

		// Recycled rows are rebound here, so the marker and CurSelectItem follow the sprite rather
		// than the row.
		imageItem.OnSelected.SetActive(sp == CurSelect);
		if (sp == CurSelect)
			CurSelectItem = imageItem;
		
		// The click handler captures this binding's sprite and row view.
		imageItem.Container.SetOnClick((o, e) =>
		{
			SelectImage(sp, imageItem);
		});
	}

	/// <summary>
	/// One line segment; DrawPivot fills six of these each frame.
	/// </summary>
	struct GUILine {
		public Vector2 startPt;
		public Vector2 endPt;
	}
}
