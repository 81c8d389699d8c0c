/*
 * Expandable FAQ entry: Awake measures the hidden description and records the collapsed size, and
 * the toggle handler grows the entry by that height and flips the arrow, or restores both.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FAQItem : MonoBehaviour
{
    [SerializeField]
    private RectTransform _rectTransfrom;
    [SerializeField]
    private Image _arrowIcon;
    [SerializeField]
    private TMP_Text _descriptionText;
    
    private float _preferredHeight;
    private Vector2 _originSize;

    private void Awake()
    {
        // Rounds the text height up to a multiple of 50, e.g. 120 becomes 150.
        _preferredHeight = Mathf.CeilToInt(_descriptionText.preferredHeight / 50f) * 50f;
        _originSize = _rectTransfrom.sizeDelta;
        _descriptionText.enabled = false;
    }

    public void OnToggled(bool isOn)
    {
        _descriptionText.enabled = isOn;

        if (isOn)
        {
            _rectTransfrom.sizeDelta = _originSize + new Vector2(0, _preferredHeight);
            _arrowIcon.rectTransform.localScale = new Vector3(1, -1, 1);
        }
        else
        {
            _rectTransfrom.sizeDelta = _originSize;
            _arrowIcon.rectTransform.localScale = Vector3.one;
        }
    }
}
