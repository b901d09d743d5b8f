// Stand-in for NGUI, the UI kit: plain components holding what the login screen sets and reads.
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public static UIInput current;
    public string value = "";
    public bool isSelected;
}

public class UIToggle : MonoBehaviour
{
    public bool value;
}

public class UILabel : MonoBehaviour
{
    public string text = "";
}

public class UISprite : MonoBehaviour
{
    public int height;
}

public class UITable : MonoBehaviour
{
    /// <summary>
    /// Only a flag here; NGUI's UITable repositions its children when it is set.
    /// </summary>
    public bool repositionNow;
}

public class UIPanel : MonoBehaviour
{
}

public class UIButton : MonoBehaviour
{
}
