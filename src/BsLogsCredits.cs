/*
 * A logs page that starts its credits list rolling each time it is shown, if a list is assigned.
 */
using UnityEngine;

public class BsLogsCredits : BsLogsPage 
{
  public BsUICreditsList creditsList;
  
  public override void OnShow()
  {
    base.OnShow();

    if (creditsList != null)
    {
      creditsList.StartCredits();
    }
  }

  public override void OnHide()
  {
    base.OnHide();
  }
}
