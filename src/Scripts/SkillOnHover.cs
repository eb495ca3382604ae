/*
 * Forwards pointer hover on a skill button to its SkillPrefab so the description panel shows that
 * skill.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SkillOnHover : MonoBehaviour,IPointerEnterHandler
{
    public SkillPrefab owner;
    void Start()
    {
        owner = GetComponent<SkillPrefab>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        owner.ChangeSkillText();
    }
}
