// Stands in for the game's UI building (part of the game stand-in): panels, labels, buttons and text prompts made of UnityEngine/TMPro stand-ins.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal static class StandInUi
{
    public static GameObject Panel(Transform parent, string name, Vector2 size)
    {
        var panel = new GameObject(name, typeof(RectTransform));
        panel.transform.SetParent(parent, false);
        ((RectTransform)panel.transform).sizeDelta = size;
        return panel;
    }

    public static TMP_Text Label(Transform parent, string name, string text)
    {
        var label = Panel(parent, name, new Vector2(400, 30)).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    public static Button Button(Transform parent, string name, string text, Action onClick, Vector2 position, Vector2 size)
    {
        GameObject item = Panel(parent, name, size);
        ((RectTransform)item.transform).anchoredPosition = position;
        var button = item.AddComponent<Button>();
        button.onClick.AddListener(() => onClick());
        Label(item.transform, "Text", text);
        return button;
    }

    // A hidden dialog with a field (<name>Input) and an OK button (<name>Ok); Enter or OK hands the text on.
    public static GameObject Prompt(Transform parent, string name, string title, bool secret, Action<string> onEnter)
    {
        GameObject dialog = Panel(parent, name, new Vector2(500, 200));
        Label(dialog.transform, name + "Title", title);
        var field = Panel(dialog.transform, name + "Input", new Vector2(400, 40)).AddComponent<TMP_InputField>();
        field.contentType = secret ? TMP_InputField.ContentType.Password : TMP_InputField.ContentType.Standard;
        field.textComponent = Label(field.transform, "Text", "");
        field.onSubmit.AddListener(text => onEnter(text));
        Button(dialog.transform, name + "Ok", "OK", () => field.Submit(), new Vector2(0, -60), new Vector2(150, 40));
        dialog.SetActive(false);
        return dialog;
    }

    public static void Show(GameObject prompt)
    {
        prompt.SetActive(true);
        TMP_InputField field = prompt.GetComponentInChildren<TMP_InputField>(true)!;
        field.text = "";
        field.ActivateInputField();
    }
}
