/*
 * Mail badge: on each MailCount event it hides the badge when the count is zero and otherwise
 * shows the number.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZMailCountLabel : ZComponentBase
{
    public Text numLabel;
    public GameObject numRoot;

    void Start()
    {
        var eventComp = GetEventComp();

        eventComp.Listen<GameEvents.MailCount>(evt =>
        {
            if (evt.count == 0)
            {
                numRoot.SetActive(false);
            }
            else
            {
                numRoot.SetActive(true);
                numLabel.text = evt.count.ToString();
            }
        });
    }
}
