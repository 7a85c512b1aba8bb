/*
 * Provides a TutorialManager singleton that Instance creates on first access and returns from then
 * on, an ArrowDirection enum numbered 0 to 3, and a Tutorial class whose Update does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using CenterNS;

public class TutorialManager
{
    public enum ArrowDirection
    {
        Left = 0,
        Right = 1,
        Up = 2,
        Down = 3
    }
    static TutorialManager _instance;
    public static TutorialManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new TutorialManager();
            }
            return _instance;
        }
    }

}

public class Tutorial
{       
    public void Update()
    {
    }
}
