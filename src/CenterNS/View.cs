/*
 * Creates the common UI panel from the GUIRoot/Canvas/UICommonPanel transform under
 * GameApp.Instance; SeachPanel is not assigned here.
 */
using UnityEngine;

namespace CenterNS
{
    public class View
    {
        public UICommonPanel CommonPanel;
        public UISeachPanel SeachPanel;


        public void Init()
        {
            CommonPanel = new UICommonPanel(GameApp.Instance.transform.Find("GUIRoot/Canvas/UICommonPanel"));
        }
    }
}
