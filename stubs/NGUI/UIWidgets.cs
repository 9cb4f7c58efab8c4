// Stand-in for the NGUI-era widgets that the screens use: plain components that keep what the code sets.
// Nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public float alpha = 1f;
}

public class UILabel : UIWidget
{
	public string text = string.Empty;
}

public class UISprite : UIWidget
{
	public string spriteName = string.Empty;

	/// The name of the atlas the sprite is taken from.
	public string atlasName { get; private set; }

	public void ChangeAtlas(string a_AtlasName)
	{
		atlasName = a_AtlasName;
	}

	public void SetDirty()
	{
	}
}
