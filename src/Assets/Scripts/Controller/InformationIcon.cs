/*
 * Hover swap: pointer enter shows the information object and hides the image and description, and
 * pointer exit reverses all three.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InformationIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private GameObject _information;
    [SerializeField]
    private GameObject _RawImage;
    [SerializeField]
    private GameObject _descriptionText;

    public void OnPointerEnter(PointerEventData eventData)
    {
        _information.gameObject.SetActive(true);
        _RawImage.gameObject.SetActive(false);
        _descriptionText.gameObject.SetActive(false);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _information.gameObject.SetActive(false);
        _RawImage.gameObject.SetActive(true);
        _descriptionText.gameObject.SetActive(true);
    }
}
