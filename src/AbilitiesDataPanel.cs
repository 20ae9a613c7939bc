using UnityEngine;

public class AbilitiesDataPanel : MonoBehaviour 
{
	
	//be sure to hook all of these up to the proper items in the scene, and into the properties in the AbilitiesDataPanel Component in the editor whenever this is created!
	public SpriteText txtItemName;
	public SpriteText txtItemDesc;
	public UIScrollList scrollList;

	void Start () 
	{
		
	}
	
	private void OnItemSnapped(IUIListObject item)
	{
		
	}
	
	public void UpdateView(StoreItemInfoInv item)
	{
	}
	
}
