/*
 * Polls the text length each frame and, when it changes, sets the content height to the text's
 * preferred height plus 20, leaving the width unchanged; edits that keep the same length cause no
 * resize.
 */
using TMPro;
using UnityEngine;

public class TextScrollVeiwAutoSizer : MonoBehaviour
{
    [SerializeField]
    private TMP_Text _text;
    [SerializeField]
    private RectTransform _contentRectTransform;

    private int _len;

    private void Awake()
    {
        if (_text != null)
        {
            _len = _text.text.Length;
        }
    }

    private void Update()
    {
        if (_text == null || _contentRectTransform == null)
        {
            return;
        }

        if (_len != _text.text.Length)
        {
            _len = _text.text.Length;
            _contentRectTransform.sizeDelta = new Vector2(_contentRectTransform.sizeDelta.x, _text.preferredHeight + 20);
        }
    }
}
