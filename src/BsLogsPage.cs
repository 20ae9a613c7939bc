/*
 * Base for logs-menu pages: showing one copies its title text into the title sprite, and disabling
 * the component runs the hide hook.
 */
using UnityEngine;

public class BsLogsPage : MonoBehaviour
{
  public SpriteText TitleSprite;
  public string TitleText;

  public IUIListObject ParentListObject;
  public SpriteText ParentLabel;

  public void OnDisable()
  {
    OnHide();
  }

  public virtual void OnShow()
  {
    if(TitleText != null)
    {
      TitleSprite.Text = TitleText;
    }
  }

  public virtual void OnHide()
  {
  }
}
