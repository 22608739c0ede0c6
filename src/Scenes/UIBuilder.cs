/*
 * Creates named GameObjects placed locally under a parent and adds the common UI components with
 * their settings; Prefabs composes every canvas, card, message and view from these helpers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

// What the Unity editor would have serialized: small helpers the scene and prefab builders share.
public static class UIBuilder
{
    public static GameObject Obj(Transform parent, string name, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        // Objects are made active, so an inactive one is switched off only after it is parented.
        go.SetActive(active);
        return go;
    }

    public static T Add<T>(Transform parent, string name) where T : Component
    {
        return Obj(parent, name).AddComponent<T>();
    }

    public static RectTransform Rect(Transform parent, string name, float width, float height)
    {
        RectTransform rectTransform = (RectTransform)Obj(parent, name).transform;
        rectTransform.sizeDelta = new Vector2(width, height);
        return rectTransform;
    }

    public static Text Txt(Transform parent, string name, string text)
    {
        Text t = Add<Text>(parent, name);
        t.text = text;
        return t;
    }

    // A button whose label (child "Text") is its target graphic.
    public static Button Btn(Transform parent, string name, string label, UnityAction action = null)
    {
        Button button = Add<Button>(parent, name);
        // A null label adds no Text child and leaves targetGraphic unset; the bookmark button
        // relies on this to hold only its own state texts.
        if (label != null)
        {
            button.targetGraphic = Txt(button.transform, "Text", label);
        }
        if (action != null)
        {
            button.onClick.AddListener(action);
        }
        return button;
    }

    public static Transform Grid(Transform parent, bool portrait)
    {
        GridLayoutGroup grid = Add<GridLayoutGroup>(parent, "Grid");
        // Portrait grids use 2 columns of 360 by 300 cells, landscape grids 4 columns of 320 by
        // 420, spaced 20 apart both ways.
        grid.constraintCount = portrait ? 2 : 4;
        grid.cellSize = portrait ? new Vector2(360, 300) : new Vector2(320, 420);
        grid.spacing = new Vector2(20, 20);
        return grid.transform;
    }

    public static InputField Field(Transform parent, string name)
    {
        InputField field = Add<InputField>(parent, name);
        // Every field gets a VirtualKeyboardController on the same object.
        field.gameObject.AddComponent<VirtualKeyboardController>();
        return field;
    }
}
